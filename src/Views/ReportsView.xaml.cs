using CommunityToolkit.Maui.Views;
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class ReportsView : ContentPage
{
    private readonly ReportsViewModel _viewModel;

    public ReportsView(ReportsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.LoadSummaryCommand.Execute(null);
    }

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
