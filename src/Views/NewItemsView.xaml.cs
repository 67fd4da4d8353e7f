/*
 * Binds the new items page to its injected view model and runs LoadItemsCommand each time the page
 * appears, not only the first time.
 */
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class NewItemsView : ContentPage
{
    private readonly NewItemsViewModel _viewModel;

    public NewItemsView(NewItemsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.LoadItemsCommand.Execute(null);
    }
}
