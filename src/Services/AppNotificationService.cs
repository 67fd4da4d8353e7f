namespace valtevik.Services;

/// <summary>
/// Shows a server notification to the user as an alert on the page the window shows.
/// </summary>
public class AppNotificationService
{
    public void Show(NotificationDto notification)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
                await page.DisplayAlert(notification.Title, notification.Message, "OK");
        });
    }
}
