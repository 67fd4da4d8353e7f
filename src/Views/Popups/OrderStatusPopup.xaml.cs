/*
 * Popup that plays a looping pulse while an order is in progress, then switches to a success view
 * listing order IDs or to a failure view with a message. The pulse loop starts in the constructor
 * and runs until ShowSuccess or ShowFailure cancels its token, and each of them hides LoadingView
 * before revealing its own view.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;

namespace valtevik.Views.Popups;

public partial class OrderStatusPopup : Popup
{
    private CancellationTokenSource _pulseCts;

    public OrderStatusPopup()
    {
        InitializeComponent();
        StartPulseAnimation();
    }

    /// <summary>
    /// As async void, the constructor doesn't wait for this loop, and the empty catch makes any
    /// exception from the animations end it silently.
    /// </summary>
    private async void StartPulseAnimation()
    {
        _pulseCts = new CancellationTokenSource();
        try
        {
            // The token is checked only between cycles, so after a cancel the current
            // scale-and-fade cycle, up to about two seconds, still plays out.
            while (!_pulseCts.IsCancellationRequested)
            {
                await PulseEllipse.ScaleTo(1.5, 1000, Easing.SinInOut);
                await PulseEllipse.FadeTo(0, 1000, Easing.SinInOut);
                // Resetting scale and opacity makes each cycle start from the same state as the
                // first.
                PulseEllipse.Scale = 1;
                PulseEllipse.Opacity = 0.2;
            }
        }
        catch { }
    }

    public async Task ShowSuccess(Dictionary<string, string> orderIds)
    {
        _pulseCts?.Cancel();
        LoadingView.IsVisible = false;
        SuccessView.IsVisible = true;

        // Fill Order IDs
        OrderIdsContainer.Clear();
        // Each entry becomes one card, with the uppercased key as a small caption above the value;
        // an empty dictionary leaves the container empty.
        foreach (var kvp in orderIds)
        {
            var idRow = new Border
            {
                BackgroundColor = Colors.White,
                StrokeShape = new RoundRectangle { CornerRadius = 12 },
                StrokeThickness = 0.5,
                Stroke = (Color)Application.Current.Resources["Gray200"],
                Padding = new Thickness(12, 8),
                Margin = new Thickness(0, 4),
                Content = new VerticalStackLayout
                {
                    Spacing = 2,
                    Children =
                    {
                        new Label
                        {
                            Text = kvp.Key.ToUpper(), 
                            FontSize = 10, 
                            FontAttributes = FontAttributes.Bold, 
                            TextColor = (Color)Application.Current.Resources["Gray500"],
                            CharacterSpacing = 1
                        },
                        new Label 
                        { 
                            Text = kvp.Value, 
                            FontSize = 15, 
                            FontAttributes = FontAttributes.Bold, 
                            TextColor = (Color)Application.Current.Resources["Primary"] 
                        }
                    }
                }
            };
            OrderIdsContainer.Add(idRow);
        }

        // Animate Success Icon
        await SuccessIcon.ScaleTo(1.2, 300, Easing.SpringOut);
        // The icon overshoots to 1.2 and then settles back to its normal size.
        await SuccessIcon.ScaleTo(1, 100, Easing.SinIn);

        // Animate Confetti
        var tasks = new List<Task>
        {
            Confetti1.TranslateTo(-60, -100, 800, Easing.CubicOut),
            Confetti1.FadeTo(1, 200).ContinueWith(_ => Dispatcher.DispatchAsync(() => Confetti1.FadeTo(0, 600))).Unwrap(),
            Confetti2.TranslateTo(60, -80, 700, Easing.CubicOut),
            Confetti2.FadeTo(1, 200).ContinueWith(_ => Dispatcher.DispatchAsync(() => Confetti2.FadeTo(0, 500))).Unwrap(),
            Confetti3.TranslateTo(0, -120, 900, Easing.CubicOut),
            Confetti3.FadeTo(1, 200).ContinueWith(_ => Dispatcher.DispatchAsync(() => Confetti3.FadeTo(0, 700))).Unwrap(),
        };
        // Each fade-out is dispatched back to the UI thread from its continuation, and Unwrap
        // makes its task finish only when that fade-out ends.
        await Task.WhenAll(tasks);
    }

    public void ShowFailure(string message)
    {
        _pulseCts?.Cancel();
        LoadingView.IsVisible = false;
        FailureView.IsVisible = true;
        // The message is shown exactly as passed in.
        ErrorLabel.Text = message;
    }

    private void OnDismissClicked(object sender, EventArgs e)
    {
        Close();
    }
}
