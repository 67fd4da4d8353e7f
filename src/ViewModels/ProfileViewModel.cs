/*
 * Shows the signed-in user's profile and handles logout. Logout first clears the auth state
 * through the auth service, then replaces the root page with the login view on the main thread.
 */
using CommunityToolkit.Mvvm.Input;
using valtevik.Services;
using Microsoft.Extensions.DependencyInjection;

namespace valtevik.ViewModels;

public partial class ProfileViewModel : BaseViewModel
{
    private readonly AuthStateService _authStateService;
    private readonly ApiService _apiService;
    private readonly AppNotificationService _notificationService;

    public ProfileViewModel(AuthStateService authStateService, ApiService apiService, AppNotificationService notificationService)
    {
        _authStateService = authStateService;
        _apiService = apiService;
        _notificationService = notificationService;
        Title = "My Profile";
        Profile = _authStateService.CurrentUser;
    }

    [RelayCommand]
    private void Logout()
    {
        _authStateService.Logout(_apiService);

        // Navigate to LoginView on the main thread
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The login view is taken from the app's service container, so its own dependencies
            // are injected rather than built by hand.
            var loginView = App.CurrentApp.Handler.MauiContext.Services.GetRequiredService<valtevik.Views.LoginView>();
            
            if (Application.Current != null)
            {
                Application.Current.MainPage = loginView;
            }

            // Also set the page of the first window
            if (Application.Current?.Windows.Count > 0)
            {
                // The first window's page is replaced as well as MainPage, so the login view
                // becomes the visible root either way.
                Application.Current.Windows[0].Page = loginView;
            }
        });
    }
}
