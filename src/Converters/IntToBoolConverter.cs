using System.Globalization;

namespace valtevik.Converters;

/// <summary>
/// True for a count above zero, e.g. to show a badge only when there is something to count.
/// </summary>
public class IntToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is int count && count > 0;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
