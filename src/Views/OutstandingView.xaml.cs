/*
 * Binds the outstanding page to its injected view model and runs LoadOutstandingCommand each time
 * the page appears, not only the first time.
 */
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class OutstandingView : ContentPage
{
    private readonly OutstandingViewModel _viewModel;

    public OutstandingView(OutstandingViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.LoadOutstandingCommand.Execute(null);
    }
}
