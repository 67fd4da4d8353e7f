using Microsoft.Extensions.DependencyInjection;
using valtevik.Views;

namespace valtevik;

public partial class App : Application
{
    public static App CurrentApp => (App)Current;

    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each new window starts at the login page, resolved from the container so its dependencies
    /// are injected.
    /// </summary>
    protected override Window CreateWindow(IActivationState activationState) =>
        new Window(Handler.MauiContext.Services.GetRequiredService<LoginView>());
}
