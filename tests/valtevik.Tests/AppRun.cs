using System.Net.Http.Json;
using System.Text.Json;
using Host;
using valtevik;
using valtevik.Views;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace valtevik.Tests;

/// <summary>
/// One run of the app as a user starts it: a fresh stand-in server, then the host's start. The
/// server lives as long as the test process, so a page still loading when its test ends never
/// loses it (the pages' own loads let a failed call escape).
/// </summary>
public sealed class AppRun
{
    public string ServerUrl { get; private init; } = "";
    public HostPlatform Host { get; private init; } = null!;

    public static async Task<AppRun> StartAsync()
    {
        var (_, url) = await StubServer.StartAsync();
        Environment.SetEnvironmentVariable("VALTEVIK_API_URL", url);
        return new AppRun { ServerUrl = url, Host = HostPlatform.Start() };
    }

    public Page? Page => Host.Window.Page;

    /// <summary>
    /// Signs in through LoginView's fields and command and waits for the shell's Products page.
    /// </summary>
    public async Task<AppShell> SignInAsync(string username = "anita", string password = "anita@123")
    {
        var login = (ViewModels.LoginViewModel)Page!.BindingContext;
        login.Username = username;
        login.Password = password;
        await login.LoginCommand.ExecuteAsync(null);
        var shell = await WaitFor(() => Page as AppShell);
        await WaitFor(() => shell.CurrentPage as InventoryView);
        return shell;
    }

    /// <summary>
    /// Navigates the shell as a tab or tile does and returns the page then shown.
    /// </summary>
    public async Task<T> GoToAsync<T>(string route) where T : Page
    {
        var shell = (Shell)Page!;
        await shell.GoToAsync(route);
        return await WaitFor(() => shell.CurrentPage as T);
    }

    /// <summary>
    /// The views of a page as they stand in its visual tree, the control template's included.
    /// </summary>
    public static IEnumerable<T> Views<T>(Element root) =>
        ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>()
            .SelectMany(child => (child is T match ? new[] { match } : Array.Empty<T>()).Concat(Views<T>(child)));

    /// <summary>
    /// Waits for a popup of that type to show over the page.
    /// </summary>
    public Task<T> PopupAsync<T>() where T : CommunityToolkit.Maui.Views.Popup =>
        WaitFor(() => (Host.Window.Navigation.ModalStack.LastOrDefault() as ContentPage)?.Content as T);

    /// <summary>
    /// Presses the page's date button, picks the date in DateSelectionPopup's pickers, confirms
    /// and waits for the popup to close.
    /// </summary>
    public async Task PickDateAsync(Page page, string button, DateTime date)
    {
        Views<Button>(page).First(b => b.Text.StartsWith(button)).SendClicked();
        var popup = await PopupAsync<DateSelectionPopup>();
        var pickers = Views<Picker>(popup).ToList();
        pickers[0].SelectedItem = date.Year.ToString();
        pickers[1].SelectedIndex = date.Month - 1;
        pickers[2].SelectedItem = date.Day.ToString();
        Views<Button>(popup).Single(b => b.Text == "Confirm").SendClicked();
        await Until(() => Host.Window.Navigation.ModalStack.Count == 0);
    }

    public static async Task<T> WaitFor<T>(Func<T?> probe, int timeoutMs = 10000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (true)
        {
            var value = probe();
            if (value is not null && value is not false) return value;
            if (DateTime.UtcNow > until) throw new TimeoutException("The app did not reach the awaited state.");
            await Task.Delay(50);
        }
    }

    public static Task Until(Func<bool> condition, int timeoutMs = 10000) =>
        WaitFor(() => condition() ? (object)true : null, timeoutMs);

    /// <summary>
    /// Ends the app's session on the server, as its expiry would.
    /// </summary>
    public async Task EndSessionAsync()
    {
        var sid = ((Services.AuthStateService)Host.Services.GetService(typeof(Services.AuthStateService))!).SessionCookie;
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", Constants.ApiKeyValue);
        client.DefaultRequestHeaders.Add("X-Session-Id", sid);
        (await client.PostAsync(ServerUrl + "/api/logout", null)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Asks the server directly, as another device of the same customer, what it holds.
    /// </summary>
    public async Task<JsonElement> ServerGetAsync(string pathAndQuery, string username = "anita", string password = "anita@123")
    {
        using var client = new HttpClient { BaseAddress = new Uri(ServerUrl) };
        client.DefaultRequestHeaders.Add("X-Api-Key", Constants.ApiKeyValue);
        var login = await client.PostAsJsonAsync("/api/login", new { username, password });
        var sid = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetProperty("Token").GetString();
        client.DefaultRequestHeaders.Add("X-Session-Id", sid);
        var response = await client.GetAsync(pathAndQuery);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message");
    }
}
