/*
 * Checks that the profile page shows the signed-in customer's details, and that logout returns to
 * LoginView and ends the session on the server.
 */
using System.Net;
using valtevik.Services;
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class ProfileTests
{
    [Fact]
    public async Task Profile_shows_the_customer_and_logout_ends_the_server_session()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync();
        // The session id is taken before logout, so it can be tried against the server afterwards.
        var sid = ((AuthStateService)run.Host.Services.GetService(typeof(AuthStateService))!).SessionCookie;

        var page = await run.GoToAsync<ProfileView>("//profile");
        var texts = AppRun.Views<Label>(page).Select(l => l.Text).ToList();
        Assert.Contains("Anita Medical Stores", texts);
        Assert.Contains("AM", texts);
        Assert.Contains("27ABCDE1234F1Z5", texts);
        Assert.Contains("MH-PZ1-20B-1001, MH-PZ1-21B-1001", texts);
        Assert.Contains("Anita Rao", texts);
        Assert.Contains("9876500011", texts);
        Assert.Contains("Pune", texts);

        ((ProfileViewModel)page.BindingContext).LogoutCommand.Execute(null);

        // The page switches to LoginView at once, while the server-side end is polled until the
        // old id gets 401 Unauthorized.
        Assert.IsType<LoginView>(run.Page);
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", Constants.ApiKeyValue);
        client.DefaultRequestHeaders.Add("X-Session-Id", sid);
        await AppRun.Until(() => client.GetAsync(run.ServerUrl + "/api/cart").Result.StatusCode == HttpStatusCode.Unauthorized);
    }
}
