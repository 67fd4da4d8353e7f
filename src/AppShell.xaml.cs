/*
 * The app's Shell marks the current tab by swapping its icon from an outlined SVG to a filled one,
 * shows the cart item count in the cart tab title, registers extra navigation routes and offers a
 * logout command. The icon and title properties raise OnPropertyChanged and are bound with the
 * shell itself as the binding context. After each navigation, every icon is reset to outlined and
 * then at most one is filled, based on the lowercased location. Logout stops notification polling,
 * clears auth state, then replaces the root page with the login view.
 */
using Microsoft.Maui.Controls;
using valtevik.Services;
using valtevik.Views;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.DependencyInjection;

namespace valtevik;

public partial class AppShell : Shell
{
    private readonly ApiService _apiService;
    private readonly AuthStateService _authStateService;
    private readonly CartStateService _cartService;

    // DEFAULT icons (outlined)
    private string _outstandingIcon = "ic_rupee.svg";
    private string _catalogueIcon = "ic_catalogue.svg";
    private string _cartIcon = "ic_cart.svg";
    private string _ordersIcon = "ic_orders.svg";
    private string _profileIcon = "ic_profile.svg";
    private string _homeIcon = "ic_home.svg";

    public AppShell(
        AuthStateService authStateService,
        ApiService apiService,
        CartStateService cartService)
    {
        InitializeComponent();

        _authStateService = authStateService;
        _apiService = apiService;
        _cartService = cartService;

        // Bindings to the icon and CartTabTitle properties resolve against the shell itself.
        BindingContext = this;

        ResetIcons();

        Navigated += OnNavigated;

        // Subscribing keeps the title in step with every later add or remove, and the direct call
        // covers items already in the cart.
        _cartService.Items.CollectionChanged += (s, e) => UpdateCartBadge();
        UpdateCartBadge();

        // GoToAsync strings must match these names, and the nameof routes change if their class is
        // renamed.
        Routing.RegisterRoute(nameof(OrderDetailView), typeof(OrderDetailView));
        Routing.RegisterRoute(nameof(NewItemsView), typeof(NewItemsView));
        Routing.RegisterRoute("CompanyMasterView", typeof(CompanyMasterView));
        Routing.RegisterRoute("helpdesk", typeof(HelpdeskView));
        Routing.RegisterRoute("reports", typeof(ReportsView));
    }

    // ================= PROPERTY =================
    public string OutstandingIcon
    {
        get => _outstandingIcon;
        set { _outstandingIcon = value; OnPropertyChanged(); }
    }

    public string CatalogueIcon
    {
        get => _catalogueIcon;
        set { _catalogueIcon = value; OnPropertyChanged(); }
    }

    public string CartIcon
    {
        get => _cartIcon;
        set { _cartIcon = value; OnPropertyChanged(); }
    }

    public string OrdersIcon
    {
        get => _ordersIcon;
        set { _ordersIcon = value; OnPropertyChanged(); }
    }

    public string ProfileIcon
    {
        get => _profileIcon;
        set { _profileIcon = value; OnPropertyChanged(); }
    }

    public string HomeIcon
    {
        get => _homeIcon;
        set { _homeIcon = value; OnPropertyChanged(); }
    }

    // ================= RESET =================
    private void ResetIcons()
    {
        HomeIcon = "ic_home.svg";
        OutstandingIcon = "ic_rupee.svg";
        CatalogueIcon = "ic_catalogue.svg";
        CartIcon = "ic_cart.svg";
        OrdersIcon = "ic_orders.svg";
        ProfileIcon = "ic_profile.svg";
    }

    // ================= NAVIGATION =================
    private void OnNavigated(object sender, ShellNavigatedEventArgs e)
    {
        // The reset and fill run as one queued action on the shell's dispatcher, so the binding
        // updates happen there.
        Dispatcher.Dispatch(() =>
        {
            ResetIcons();

            // Matching is by substring and the first match wins. For example,
            // "//orders/orderdetailview" contains "orders", so the Orders icon stays filled on the
            // detail page. A location matching none of the checks leaves every icon outlined.
            var route = CurrentState.Location.ToString().ToLower();

            if (route.Contains("home"))
            {
                HomeIcon = "ic_home_filled.svg";
            }
            else if (route.Contains("outstanding"))
            {
                OutstandingIcon = "ic_rupee_filled.svg";
            }
            else if (route.Contains("inventory"))
            {
                CatalogueIcon = "ic_catalogue_filled.svg";
            }
            else if (route.Contains("cart"))
            {
                CartIcon = "ic_cart_filled.svg";
            }
            else if (route.Contains("orders"))
            {
                OrdersIcon = "ic_orders_filled.svg";
            }
            else if (route.Contains("profile"))
            {
                ProfileIcon = "ic_profile_filled.svg";
            }
        });
    }

    string _cartTabTitle = "Cart";

    public string CartTabTitle
    {
        get => _cartTabTitle;
        set { _cartTabTitle = value; OnPropertyChanged(); }
    }

    void UpdateCartBadge()
    {
        int count = _cartService.Items.Count;

        // With 3 items this gives "Cart (3)", and with 0 items it gives plain "Cart".
        CartTabTitle = count > 0
            ? $"Cart ({count})"
            : "Cart";
    }


    /// <summary>
    /// The generated LogoutCommand is what XAML binds to. Logout itself is private.
    /// </summary>
    [RelayCommand]
    void Logout()
    {
        // The polling service is resolved from the app's container instead of being injected, and
        // GetRequiredService throws if it is not registered.
        var pollingService = App.CurrentApp.Handler.MauiContext.Services.GetRequiredService<NotificationPollingService>();
        pollingService.StopPolling();

        // Clear auth state
        _authStateService.Logout(_apiService);

        // Navigate back to the login page
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var loginPage = App.CurrentApp.Handler.MauiContext.Services.GetRequiredService<LoginView>();

            // When a window exists, its root page is replaced with the login page, dropping the
            // whole shell. Otherwise MainPage is set.
            if (Application.Current?.Windows.Count > 0)
            {
                Application.Current.Windows[0].Page = loginPage;
            }
            else
            {
                Application.Current.MainPage = loginPage;
            }
        });
    }

}
