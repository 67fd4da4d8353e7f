/*
 * Shows a helpdesk success popup with the given number, then, once opened, scales in the icon and
 * bursts three confetti pieces; dismissing closes it returning true.
 */
using CommunityToolkit.Maui.Views;

namespace valtevik.Views.Popups;

public partial class HelpdeskSuccessPopup : Popup
{
    public HelpdeskSuccessPopup(string ticketNo)
    {
        InitializeComponent();
        TicketIdLabel.Text = ticketNo;
        
        // Start animations on open
        this.Opened += async (s, e) => await AnimateSuccess();
    }

    private async Task AnimateSuccess()
    {
        // Reset
        SuccessIcon.Scale = 0;
        Confetti1.Opacity = 0;
        Confetti2.Opacity = 0;
        Confetti3.Opacity = 0;

        // Animate Icon
        await SuccessIcon.ScaleTo(1.2, 400, Easing.SpringOut);
        // Settles back from the 1.2 overshoot, so the icon takes 500 ms before confetti starts.
        await SuccessIcon.ScaleTo(1.0, 100);

        // Animate Confetti
        _ = Confetti1.FadeTo(0.6, 200);
        _ = Confetti1.TranslateTo(-60, -80, 800, Easing.CubicOut);
        
        _ = Confetti2.FadeTo(0.6, 200);
        _ = Confetti2.TranslateTo(60, -80, 800, Easing.CubicOut);

        _ = Confetti3.FadeTo(0.6, 200);
        _ = Confetti3.TranslateTo(0, -100, 800, Easing.CubicOut);

        // Confetti calls are not awaited so all run together; this waits out the 800 ms moves.
        await Task.Delay(800);

        // Fade back confetti
        _ = Confetti1.FadeTo(0, 500);
        _ = Confetti2.FadeTo(0, 500);
        // Awaiting only this fade suffices since all three take 500 ms.
        await Confetti3.FadeTo(0, 500);
    }

    private void OnDismissClicked(object sender, EventArgs e)
    {
        Close(true); // Closes the popup and returns true to the awaiter
    }
}
