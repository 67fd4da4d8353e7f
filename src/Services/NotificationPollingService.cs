namespace valtevik.Services;

/// <summary>
/// After sign-in, fetches the server's new notifications at once and then every 30 seconds,
/// and hands each one to AppNotificationService, until StopPolling.
/// </summary>
public class NotificationPollingService
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

    private readonly ApiService _apiService;
    private readonly AppNotificationService _notificationService;
    private CancellationTokenSource _pollingCts;

    public NotificationPollingService(ApiService apiService, AppNotificationService notificationService)
    {
        _apiService = apiService;
        _notificationService = notificationService;
    }

    /// <summary>
    /// Only Android asks the user for permission to post notifications.
    /// </summary>
    public async Task CheckAndRequestPermissionAsync()
    {
#if ANDROID
        var status = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
        if (status != PermissionStatus.Granted)
            await Permissions.RequestAsync<Permissions.PostNotifications>();
#else
        await Task.CompletedTask;
#endif
    }

    public void StartPolling()
    {
        StopPolling();
        var cts = _pollingCts = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    foreach (var notification in await _apiService.GetNotificationsAsync())
                        _notificationService.Show(notification);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"[NotificationPolling] {ex.Message}");
                }

                try
                {
                    await Task.Delay(PollInterval, cts.Token);
                }
                catch (TaskCanceledException) { }
            }
        });
    }

    public void StopPolling()
    {
        _pollingCts?.Cancel();
        _pollingCts = null;
    }
}
