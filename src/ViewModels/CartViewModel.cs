using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using valtevik.Services;
using valtevik.Views.Popups;

namespace valtevik.ViewModels;

public partial class CartViewModel : BaseViewModel
{
    private readonly ApiService _apiService;
    private readonly CartStateService _cartService;

    [ObservableProperty]
    private ObservableCollection<VendorGroup> _groupedItems = new();

    [ObservableProperty]
    private decimal _totalAmount;

    public CartViewModel(ApiService apiService, CartStateService cartService, AuthStateService authStateService)
    {
        Title = "My Cart";
        _apiService = apiService;
        _cartService = cartService;
        Profile = authStateService.CurrentUser;

        // Every add, change or removal in the cart state rebuilds the groups and the total.
        _cartService.Items.CollectionChanged += (s, e) => RefreshGroups();
        RefreshGroups();
    }

    private void RefreshGroups()
    {
        GroupedItems = new ObservableCollection<VendorGroup>(
            _cartService.Items.GroupBy(i => i.VendorName).Select(g => new VendorGroup(g.Key, g)));
        TotalAmount = _cartService.Items.Sum(i => i.PTR * i.CartQty);
    }

    /// <summary>
    /// The popup shows while the order is placed, then turns into the success view with one
    /// order id per vendor, or the failure view with the server's reason.
    /// </summary>
    [RelayCommand]
    private async Task CheckoutAsync()
    {
        if (IsBusy) return;
        IsBusy = true;

        var popup = new OrderStatusPopup();
        var popupClosed = Shell.Current.ShowPopupAsync(popup);
        try
        {
            var request = new PlaceOrderRequest
            {
                CartItems = _cartService.Items.ToDictionary(i => i.CartKey, i => new CartItemPayload { Qty = i.CartQty })
            };
            var result = await _apiService.PlaceOrderAsync(request);
            if (result.Success)
            {
                _cartService.Clear();
                await popup.ShowSuccess(result.OrderIds);
            }
            else
            {
                popup.ShowFailure(result.Message);
            }
        }
        catch (Exception ex)
        {
            popup.ShowFailure(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }

        await popupClosed;
    }
}

/// <summary>
/// One vendor's cart items; TotalValue is PTR times quantity over them.
/// </summary>
public class VendorGroup : List<ItemDto>
{
    public string VendorName { get; }
    public int ItemCount => Count;
    public decimal TotalValue => this.Sum(i => i.PTR * i.CartQty);

    public VendorGroup(string vendorName, IEnumerable<ItemDto> items) : base(items)
    {
        VendorName = vendorName;
    }
}
