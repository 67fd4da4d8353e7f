/*
 * Builds the page's XAML layout, then binds it to the supplied CartViewModel.
 */
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class CartView : ContentPage
{
    public CartView(CartViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
