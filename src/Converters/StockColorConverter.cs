/*
 * Maps a stock quantity to either a label or a status colour, chosen by the binding parameter.
 */
using System.Globalization;

namespace valtevik.Converters;

public class StockColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-decimal values, null or an int included, count as zero and show as out of stock.
        decimal qty = value is decimal d ? d : 0m;
        var p = parameter as string;

        if (p == "label")
        {
            return qty <= 0 ? "Out of Stock" : $"Stock: {qty:0}";
        }

        // red / orange / green
        if (qty <= 0) return Color.FromArgb("#EF4444");       // red
        // Bounds are inclusive, so 5 is orange and 5.1 is green.
        if (qty <= 5) return Color.FromArgb("#F59E0B");       // orange
        return Color.FromArgb("#16A34A");                     // green
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
