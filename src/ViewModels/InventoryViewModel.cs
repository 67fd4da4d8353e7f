using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using valtevik.Services;

namespace valtevik.ViewModels;

public partial class InventoryViewModel : BaseViewModel
{
    private readonly ApiService _apiService;
    private readonly CartStateService _cartService;
    private List<AdDto> _ads = new();
    /// <summary>
    /// Replaced on every keystroke, so the suggestions of an older search are dropped.
    /// </summary>
    private CancellationTokenSource _searchCts;

    [ObservableProperty]
    private ObservableCollection<AdDto> _currentAds = new();

    [ObservableProperty]
    private ObservableCollection<ItemDto> _items = new();

    [ObservableProperty]
    private ObservableCollection<string> _suggestions = new();

    [ObservableProperty]
    private string _searchText = string.Empty;

    public InventoryViewModel(ApiService apiService, CartStateService cartService, AuthStateService authStateService)
    {
        Title = "Products";
        _apiService = apiService;
        _cartService = cartService;
        Profile = authStateService.CurrentUser;
    }

    /// <summary>
    /// The ad type match is exact and case-sensitive, so an ad of any other type appears in none of
    /// these lists.
    /// </summary>
    public List<AdDto> GetHomeAds() => _ads.Where(a => a.AdType == "Home").ToList();
    public List<AdDto> GetShopAds() => _ads.Where(a => a.AdType == "Shop").ToList();
    public List<AdDto> GetProductAds() => _ads.Where(a => a.AdType == "Product").ToList();

    /// <summary>
    /// The ads load first; the rotation starts once they are there, beginning with the home ads.
    /// </summary>
    [RelayCommand]
    public async Task InitializeAsync()
    {
        try
        {
            IsBusy = true;
            _ads = await _apiService.GetAdsAsync();
            CurrentAds = new ObservableCollection<AdDto>(GetHomeAds());
            AdDisplayService.Start();

            Items = WithCartQty(await _apiService.GetItemsAsync("", "", "", false, false, false, null, null));
        }
        catch (Exception ex)
        {
            // A load cut short by signing out has no shell left to report to.
            if (Shell.Current is Shell shell)
                await shell.DisplayAlert("Error", "Failed to load products: " + ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    async partial void OnSearchTextChanged(string value)
    {
        // Cancelling first also stops an older search when the box is cleared, so its late results
        // cannot refill the suggestions.
        _searchCts?.Cancel();
        _searchCts = new CancellationTokenSource();
        var token = _searchCts.Token;

        if (string.IsNullOrWhiteSpace(value))
        {
            Suggestions.Clear();
            return;
        }

        try
        {
            var items = await _apiService.GetItemsAsync(value.Trim(), "", "", false, false, false, null, null, token);
            // This is checked again after the await, so a reply that arrives after a newer
            // keystroke is dropped even if the request ignored the token.
            if (token.IsCancellationRequested) return;
            // Several items can share a name, so Distinct makes each name appear only once.
            Suggestions = new ObservableCollection<string>(items.Select(i => i.Name).Distinct());
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Lists every vendor's item of the chosen name.
    /// </summary>
    [RelayCommand]
    private async Task SelectSuggestionAsync(string name)
    {
        if (string.IsNullOrEmpty(name)) return;
        // Cancelling the pending search keeps its late reply from reopening the suggestion list
        // that was just cleared.
        _searchCts?.Cancel();
        Suggestions.Clear();

        try
        {
            IsBusy = true;
            var items = await _apiService.GetItemsAsync(name, "", "", false, false, false, null, null);
            // Only items whose name equals the chosen one exactly are kept.
            Items = WithCartQty(items.Where(i => i.Name == name));
        }
        catch (Exception)
        {
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Items already in the cart show the cart's quantity.
    /// </summary>
    private ObservableCollection<ItemDto> WithCartQty(IEnumerable<ItemDto> items)
    {
        var list = new ObservableCollection<ItemDto>();
        foreach (var item in items)
        {
            // Items are matched by CartKey. An item not in the cart keeps the quantity it came
            // with.
            var inCart = _cartService.Items.FirstOrDefault(i => i.CartKey == item.CartKey);
            if (inCart != null)
                item.CartQty = inCart.CartQty;
            list.Add(item);
        }
        return list;
    }

    [RelayCommand]
    private async Task IncreaseQtyAsync(ItemDto item)
    {
        if (item == null) return;

        // The quantity and cart state change before the server call, and are rolled back by one if
        // the call fails.
        item.CartQty += 1;
        _cartService.SyncItemQty(item);

        try
        {
            await _apiService.UpdateCartAsync(item.CartKey, item.CartQty);
        }
        catch { item.CartQty -= 1; _cartService.SyncItemQty(item); }
    }

    [RelayCommand]
    private async Task DecreaseQtyAsync(ItemDto item)
    {
        // The quantity never goes below zero.
        if (item == null || item.CartQty <= 0) return;

        item.CartQty -= 1;
        _cartService.SyncItemQty(item);

        try
        {
            await _apiService.UpdateCartAsync(item.CartKey, item.CartQty);
        }
        catch { item.CartQty += 1; _cartService.SyncItemQty(item); }
    }

    [RelayCommand]
    private async Task ToggleSavedAsync(ItemDto item)
    {
        if (item == null) return;

        // The flag is flipped before the call and flipped back on failure, so the view matches
        // what the server accepted.
        item.IsSaved = !item.IsSaved;

        try
        {
            await _apiService.ToggleSavedAsync(item.CartKey);
        }
        catch
        {
            item.IsSaved = !item.IsSaved;
        }
    }
}
