/*
 * Binds the orders page to its injected OrdersViewModel and awaits the view model's
 * InitializeAsync each time the page appears. The user picks the from and to dates through a
 * DateSelectionPopup that opens showing the view model's current value for that date.
 */
using CommunityToolkit.Maui.Views;
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class OrdersView : ContentPage
{
    private readonly OrdersViewModel _viewModel;

    public OrdersView(OrdersViewModel viewModel)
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

    /// <summary>
    /// A cancelled popup gives null and leaves the date as it was.
    /// </summary>
    private async void OnFromDateClicked(object sender, EventArgs e)
    {
        if (await this.ShowPopupAsync(new DateSelectionPopup("From Date", _viewModel.FromDate)) is DateTime date)
            _viewModel.FromDate = date;
    }

    private async void OnToDateClicked(object sender, EventArgs e)
    {
        if (await this.ShowPopupAsync(new DateSelectionPopup("To Date", _viewModel.ToDate)) is DateTime date)
            _viewModel.ToDate = date;
    }
}
