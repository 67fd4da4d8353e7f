/*
 * Drives the login screen: it checks that both fields are filled, sends the credentials to the
 * API, and on success stores the token and profile, loads the cart, then replaces the app's root
 * page with the shell resolved from the service container. IsBusy is raised for the duration of
 * the request so that repeated taps do nothing, and ErrorMessage carries either the validation
 * text or the API's failure message back to the view.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using valtevik.Services;

namespace valtevik.ViewModels
{
    public partial class LoginViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;
        private readonly AuthStateService _authStateService;
        private readonly CartStateService _cartService;
        private readonly NotificationPollingService _pollingService;

        [ObservableProperty]
        private string username = string.Empty;

        [ObservableProperty]
        private string password = string.Empty;

        [ObservableProperty]
        private string errorMessage = string.Empty;

        [ObservableProperty]
        private bool isPasswordHidden = true;

        public LoginViewModel(ApiService apiService, AuthStateService authStateService, CartStateService cartService, NotificationPollingService pollingService)
        {
            _apiService = apiService;
            _authStateService = authStateService;
            _cartService = cartService;
            _pollingService = pollingService;
            Title = "Login";
        }

        [RelayCommand]
        private void TogglePasswordVisibility()
        {
            IsPasswordHidden = !IsPasswordHidden;
        }

        [RelayCommand]
        private async Task LoginAsync()
        {
            // IsBusy is set before the first await and cleared at the end, so a second invocation
            // during a request returns here immediately.
            if (IsBusy) return;
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                ErrorMessage = "Please enter username and password.";
                return;
            }

            IsBusy = true;
            // A message left over from an earlier failed attempt is cleared before the new
            // request.
            ErrorMessage = string.Empty;

            // Only the username is trimmed; the password is sent as typed.
            var result = await _apiService.LoginAsync(Username.Trim(), Password);

            if (result.Success)
            {
                // The token is set on ApiService before the cart load below, which is given this
                // same ApiService instance.
                _apiService.SetToken(result.Token);
                await _authStateService.SetUserAsync(result.Profile, result.Token);
                await _cartService.LoadFromApiAsync(_apiService);
                
                // Background polling setup (fire and forget)
                _ = Task.Run(async () => {
                    try {
                        await _pollingService.CheckAndRequestPermissionAsync();
                        _pollingService.StartPolling();
                    } catch { }
                });

                // The root page swap is posted to the main thread because UI objects must be
                // changed there.
                MainThread.BeginInvokeOnMainThread(() => {
                    var shell = App.CurrentApp.Handler.MauiContext.Services.GetRequiredService<AppShell>();
                    if (Application.Current != null) {
                        Application.Current.MainPage = shell;
                    }
                    // Both Application.MainPage and the first window's Page are set to the same
                    // shell instance.
                    if (Application.Current?.Windows.Count > 0) {
                        Application.Current.Windows[0].Page = shell;
                    }
                });
            }
            else
            {
                // Falls back to a generic message when the API result has no message.
                ErrorMessage = result.Message ?? "Login failed.";
            }

            IsBusy = false;
        }
    }
}
