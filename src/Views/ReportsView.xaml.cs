/*
 * Shows the reports page bound to ReportsViewModel and loads its summary on first appearance. The
 * From and To buttons open a DateSelectionPopup seeded with the current date and write a confirmed
 * date back to the view model.
 */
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

    private bool _loaded;

    /// <summary>
    /// Loads once when first shown; a closing date popup shows the page again, and the date it
    /// sets reloads.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        _viewModel.LoadSummaryCommand.Execute(null);
    }

    private async void OnFromDateClicked(object sender, EventArgs e)
    {
        // Only a DateTime result is applied; a popup closed with any other result, including null,
        // leaves FromDate unchanged.
        if (await this.ShowPopupAsync(new DateSelectionPopup("From Date", _viewModel.FromDate)) is DateTime date)
            _viewModel.FromDate = date;
    }

    private async void OnToDateClicked(object sender, EventArgs e)
    {
        // ToDate follows the same rule as FromDate.
        if (await this.ShowPopupAsync(new DateSelectionPopup("To Date", _viewModel.ToDate)) is DateTime date)
            _viewModel.ToDate = date;
    }
}
