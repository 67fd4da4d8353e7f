using valtevik.ViewModels;

namespace valtevik.Views;

/// <summary>
/// Shell hands the OrderId query to the view model, which loads the order when it arrives.
/// </summary>
public partial class OrderDetailView : ContentPage
{
    public OrderDetailView(OrderDetailViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
