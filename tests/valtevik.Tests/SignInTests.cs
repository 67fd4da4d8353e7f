/*
 * Drives a started app through the login view model: it checks the validation messages, the
 * password visibility toggle, and the state after a successful sign-in.
 */
using valtevik.Services;
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class SignInTests
{
    [Fact]
    public async Task Sign_in_refuses_empty_and_wrong_credentials_then_opens_the_shell_with_the_server_cart()
    {
        var run = await AppRun.StartAsync();
        var login = (LoginViewModel)run.Page!.BindingContext;
        // The error label is found by its red text colour, so changing that colour breaks this
        // lookup.
        var error = AppRun.Views<Label>(run.Page).First(l => l.TextColor == Colors.Red);

        login.Username = "anita";
        await login.LoginCommand.ExecuteAsync(null);
        // Only the username is set here, so the empty-field check runs before any credential
        // check.
        Assert.Equal("Please enter username and password.", error.Text);

        login.Password = "wrong";
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal("Invalid username or password.", error.Text);
        // A failed login leaves the login view in place.
        Assert.IsType<LoginView>(run.Page);

        var password = AppRun.Views<Entry>(run.Page).Single(e => e.Placeholder == "Password");
        Assert.True(password.IsPassword);
        login.TogglePasswordVisibilityCommand.Execute(null);
        Assert.False(password.IsPassword);

        var shell = await run.SignInAsync();

        // After a successful sign-in, the shell navigates to the inventory route.
        Assert.Equal("//inventory", shell.CurrentState.Location.ToString());
        var cart = run.Host.Services.GetService(typeof(CartStateService)) as CartStateService;
        // The cart service from the host already holds exactly one item after sign-in.
        var item = Assert.Single(cart!.Items);
        Assert.Equal(("AZI500_V01", 2), (item.CartKey, item.CartQty));
    }
}
