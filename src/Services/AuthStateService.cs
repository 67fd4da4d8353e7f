using CommunityToolkit.Mvvm.ComponentModel;

namespace valtevik.Services;

/// <summary>
/// The signed-in customer and the server session, held in memory for the app's lifetime.
/// ApiService listens to SessionCookie and re-applies its session headers when it changes.
/// </summary>
public partial class AuthStateService : ObservableObject
{
    [ObservableProperty]
    private UserProfile _currentUser;

    [ObservableProperty]
    private string _sessionCookie;

    public Task SetUserAsync(UserProfile user, string token)
    {
        CurrentUser = user;
        SessionCookie = token;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The logout request takes the session headers with it when it is sent, so the user and
    /// session are cleared right after, without waiting for the server's answer.
    /// </summary>
    public void Logout(ApiService apiService)
    {
        _ = apiService.LogoutAsync();
        CurrentUser = null;
        SessionCookie = null;
    }
}
