/*
 * Checks that a freshly started app shows the login view first.
 */
using valtevik.Views;

namespace valtevik.Tests;

public class StartTests
{
    [Fact]
    public async Task The_app_opens_with_the_login_page()
    {
        var run = await AppRun.StartAsync();

        Assert.IsType<LoginView>(run.Page);
    }
}
