// Stands in for the CommunityToolkit.Maui package, which the registry here doesn't serve.
// It holds only what the app uses: Popup and ShowPopupAsync, StatusBarBehavior,
// IsStringNotNullOrEmptyConverter and UseMauiCommunityToolkit.
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Core")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// Content shown over a page until Close is called; Close hands its result to the caller of
    /// ShowPopupAsync.
    /// </summary>
    public class Popup : ContentView
    {
        internal TaskCompletionSource<object?>? Result;

        public Color Color { get; set; } = Colors.White;

        public event EventHandler? Opened;

        internal void RaiseOpened() => Opened?.Invoke(this, EventArgs.Empty);

        public void Close(object? result = null) => Result?.TrySetResult(result);
    }

    public static class PopupExtensions
    {
        /// <summary>
        /// Shows the popup as a modal page over the page and removes it when the popup closes.
        /// </summary>
        public static async Task<object?> ShowPopupAsync(this Page page, Popup popup)
        {
            popup.Result = new TaskCompletionSource<object?>();
            var modal = new ContentPage { Content = popup, BackgroundColor = popup.Color };
            await page.Navigation.PushModalAsync(modal, false);
            popup.RaiseOpened();
            var result = await popup.Result.Task;
            if (page.Navigation.ModalStack.Contains(modal))
                await page.Navigation.PopModalAsync(false);
            return result;
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// The device's status bar isn't here, so the behavior only holds its colour and style.
    /// </summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        public Color StatusBarColor { get; set; } = Colors.Transparent;
        public StatusBarStyle StatusBarStyle { get; set; }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class IsStringNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
