/*
 * Binds the home page to an injected DashboardViewModel and awaits its InitializeAsync every time
 * the page appears, not only the first time.
 */
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class HomeView : ContentPage
{
    private readonly DashboardViewModel _viewModel;

    public HomeView(DashboardViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.InitializeAsync();
    }
}
