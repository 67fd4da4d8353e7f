using System.Collections.ObjectModel;

namespace valtevik.Services;

/// <summary>
/// The items in the signed-in user's cart, one entry per CartKey; pages change it first and
/// the server after.
/// </summary>
public class CartStateService
{
    public ObservableCollection<ItemDto> Items { get; } = new();

    /// <summary>
    /// Adds the item, replaces the entry with the same CartKey, or removes it at quantity 0.
    /// Each change raises CollectionChanged, so badges and totals follow quantity changes too.
    /// </summary>
    public void SyncItemQty(ItemDto item)
    {
        var existing = Items.FirstOrDefault(i => i.CartKey == item.CartKey);
        if (item.CartQty <= 0)
        {
            if (existing != null) Items.Remove(existing);
        }
        else if (existing == null)
        {
            Items.Add(item);
        }
        else
        {
            Items[Items.IndexOf(existing)] = item;
        }
    }

    public async Task LoadFromApiAsync(ApiService apiService)
    {
        var items = await apiService.GetCartAsync();
        Items.Clear();
        foreach (var item in items)
            Items.Add(item);
    }

    /// <summary>
    /// Emptied after an order, which the server has emptied too.
    /// </summary>
    public void Clear() => Items.Clear();
}
