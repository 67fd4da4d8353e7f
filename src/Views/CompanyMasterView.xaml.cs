/*
 * Binds the Company Master page to its injected view model and runs the view model's
 * InitializeCommand each time the page appears.
 */
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class CompanyMasterView : ContentPage
{
    private readonly CompanyMasterViewModel _viewModel;

    public CompanyMasterView(CompanyMasterViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.InitializeCommand.Execute(null);
    }
}
