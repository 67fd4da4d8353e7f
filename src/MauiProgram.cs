using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using valtevik.Services;
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit();

        // Services are singletons, so the session, cart and polling state is shared by every page
        // and survives navigation between them.
        builder.Services.AddSingleton<ApiService>();
        builder.Services.AddSingleton<AuthStateService>();
        builder.Services.AddSingleton<CartStateService>();
        builder.Services.AddSingleton<NotificationPollingService>();
        builder.Services.AddSingleton<AppNotificationService>();

        // A new shell, page and view model each time, so pages read the signed-in profile.
        builder.Services.AddTransient<AppShell>();

        // Views take their view model through the constructor, so a view and its view model must
        // both be registered here or resolution fails.
        builder.Services.AddTransient<LoginView>();
        builder.Services.AddTransient<InventoryView>();
        builder.Services.AddTransient<HomeView>();
        builder.Services.AddTransient<CartView>();
        builder.Services.AddTransient<OrdersView>();
        builder.Services.AddTransient<OrderDetailView>();
        builder.Services.AddTransient<OutstandingView>();
        builder.Services.AddTransient<ProfileView>();
        builder.Services.AddTransient<HelpdeskView>();
        builder.Services.AddTransient<NewItemsView>();
        builder.Services.AddTransient<CompanyMasterView>();
        builder.Services.AddTransient<ReportsView>();

        // View models read the current user in their constructors, so a fresh transient instance
        // picks up whoever is signed in at that moment.
        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddTransient<InventoryViewModel>();
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<CartViewModel>();
        builder.Services.AddTransient<OrdersViewModel>();
        builder.Services.AddTransient<OrderDetailViewModel>();
        builder.Services.AddTransient<OutstandingViewModel>();
        builder.Services.AddTransient<ProfileViewModel>();
        builder.Services.AddTransient<HelpdeskViewModel>();
        builder.Services.AddTransient<NewItemsViewModel>();
        builder.Services.AddTransient<CompanyMasterViewModel>();
        builder.Services.AddTransient<ReportsViewModel>();

        return builder.Build();
    }
}
