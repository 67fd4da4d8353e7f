namespace valtevik.Tests;

public class NotificationTests
{
    [Fact]
    public async Task New_server_notifications_are_shown_once_after_sign_in()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();

        await AppRun.Until(() => run.Host.Alerts.Count == 2);
        Assert.Equal(new[] { "Delivery schedule", "Scheme update" }, run.Host.Alerts.Select(a => a.Title).Order());
        Assert.Empty((await run.ServerGetAsync("/api/notifications")).EnumerateArray());

        shell.LogoutCommand.Execute(null);
        await run.SignInAsync();
        await Task.Delay(500);
        // The products load that the logout cut short may report its error too; only the
        // notifications are counted.
        Assert.Equal(2, run.Host.Alerts.Count(a => a.Title is "Delivery schedule" or "Scheme update"));
    }
}
