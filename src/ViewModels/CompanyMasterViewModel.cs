/*
 * Lists manufacturer names from the API, sorted alphabetically and shown 30 at a time, with more
 * appended on demand and a case-insensitive filter driven by the search text.
 * _filteredManufacturers is the source for paging, and the count of ManufacturerGroups acts as the
 * offset, so the groups must be cleared whenever the filtered list is replaced. A group fetches
 * its items the first time it is expanded, taking quantities from the shared cart service for
 * items with a matching CartKey. Quantity and saved-state commands change the item first, call the
 * API, and undo the change if the call throws.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Linq;
using valtevik.Services;

namespace valtevik.ViewModels
{
    public partial class CompanyMasterViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;
        private readonly CartStateService _cartService;

        [ObservableProperty]
        private ObservableCollection<ManufacturerGroup> _manufacturerGroups = new();

        [ObservableProperty]
        private bool _isRefreshing;

        [ObservableProperty]
        private string _searchText = string.Empty;

        [ObservableProperty]
        private bool _hasMoreManufacturers;

        /// <summary>
        /// Full sorted name list from the last successful load; filtering always starts from this,
        /// never from the previous filter result.
        /// </summary>
        private List<string> _allManufacturers = new();
        /// <summary>
        /// Current search result that LoadNextBatch pages through.
        /// </summary>
        private List<string> _filteredManufacturers = new();
        private const int PageSize = 30;

        public CompanyMasterViewModel(ApiService apiService, CartStateService cartService, AuthStateService authStateService)
        {
            Title = "Company Master";
            _apiService = apiService;
            _cartService = cartService;
            Profile = authStateService.CurrentUser;
        }

        partial void OnSearchTextChanged(string value)
        {
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // Required before the filter is rebuilt, because LoadNextBatch uses the current group
            // count as its skip offset.
            ManufacturerGroups.Clear();

            if (string.IsNullOrWhiteSpace(SearchText))
            {
                _filteredManufacturers = _allManufacturers.ToList();
            }
            else
            {
                // For example, a search of "  ACME " becomes "acme" and matches "Acme Corp" or
                // "Pacme".
                var term = SearchText.Trim().ToLower();
                _filteredManufacturers = _allManufacturers
                    .Where(x => x.ToLower().Contains(term))
                    .ToList();
            }

            LoadNextBatch();
        }

        [RelayCommand]
        public async Task InitializeAsync()
        {
            // Skips reloading when groups are already shown, unless a pull-to-refresh has set
            // IsRefreshing; the finally block clears that flag again.
            if (ManufacturerGroups.Any() && !IsRefreshing) return;

            try
            {
                IsBusy = true;
                var mfgs = await _apiService.GetManufacturersAsync();
                _allManufacturers = mfgs.OrderBy(x => x).ToList();
                _filteredManufacturers = _allManufacturers.ToList();

                ManufacturerGroups.Clear();
                LoadNextBatch();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", "Failed to load manufacturers: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        [RelayCommand]
        private void LoadMore()
        {
            // Blocks paging while InitializeAsync is replacing the lists.
            if (IsBusy) return;
            LoadNextBatch();
        }

        private void LoadNextBatch()
        {
            // With 30 groups shown and 45 filtered names, this skips 30 and takes 15; the count
            // then reaches 45, so HasMoreManufacturers becomes false.
            int offset = ManufacturerGroups.Count;
            var nextBatch = _filteredManufacturers
                .Skip(offset)
                .Take(PageSize)
                .ToList();

            foreach (var name in nextBatch)
            {
                ManufacturerGroups.Add(new ManufacturerGroup(name));
            }

            HasMoreManufacturers = ManufacturerGroups.Count < _filteredManufacturers.Count;
        }

        [RelayCommand]
        private async Task ToggleGroupAsync(ManufacturerGroup group)
        {
            if (group == null) return;

            group.IsExpanded = !group.IsExpanded;
            
            // Fetches only when expanding a group with no items, so collapsing and reopening
            // reuses the loaded list; a fetch that returned nothing is tried again on the next
            // expand.
            if (group.IsExpanded && !group.Items.Any())
            {
                await LoadItemsForGroupAsync(group);
            }
        }

        private async Task LoadItemsForGroupAsync(ManufacturerGroup group)
        {
            try
            {
                group.IsBusy = true;
                // Fetch items on demand for this company
                var items = await _apiService.GetItemsAsync("", "", group.Name, false, false, false, null, null, default);
                
                group.Items.Clear();
                foreach (var item in items)
                {
                    // Copies the local cart quantity so items already in the cart show their
                    // count.
                    var localNode = _cartService.Items.FirstOrDefault(i => i.CartKey == item.CartKey);
                    if (localNode != null)
                    {
                        item.CartQty = localNode.CartQty;
                    }
                    group.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", "Failed to load items: " + ex.Message, "OK");
            }
            finally
            {
                group.IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task IncreaseQtyAsync(ItemDto item)
        {
            if (item == null) return;

            // If search had results and this is the first adjustment, clear search to reset list
            if (item.CartQty == 0 && !string.IsNullOrWhiteSpace(SearchText))
            {
                // Setting SearchText runs ApplyFilter through the generated change hook, replacing
                // the displayed groups with new ManufacturerGroup objects.
                SearchText = string.Empty;
            }

            item.CartQty += 1;
            // Local cart state changes before the server call and is rolled back if the call
            // fails.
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
            // The guard keeps the quantity from going below zero.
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

            item.IsSaved = !item.IsSaved;

            try
            {
                await _apiService.ToggleSavedAsync(item.CartKey);
            }
            catch
            {
                // Flips the flag back so the item matches the server state again.
                item.IsSaved = !item.IsSaved;
            }
        }
    }
}
