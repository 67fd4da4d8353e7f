/*
 * Lists items whose dates fall between FromDate and ToDate and that match SearchText, reloading
 * after a 400 ms pause whenever any of those three change. Each edit cancels the previous pending
 * search, so only the latest one loads. Loaded items take their CartQty from the matching cart
 * entry, and DaysRangeText summarises the span and item count. Saved state is flipped locally
 * first and restored if the API call throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using valtevik.Services;

namespace valtevik.ViewModels
{
    public partial class NewItemsViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;
        private readonly CartStateService _cartService;
        /// <summary>
        /// Holds the cancellation source of the most recent pending search; each trigger cancels
        /// and replaces it.
        /// </summary>
        private CancellationTokenSource _searchCts;

        [ObservableProperty]
        private string _searchText = string.Empty;

        [ObservableProperty]
        private DateTime _fromDate = DateTime.Now.AddDays(-30);

        [ObservableProperty]
        private DateTime _toDate = DateTime.Now;

        /// <summary>
        /// Matches the default span counted inclusively: FromDate is 30 days before ToDate, so
        /// (ToDate - FromDate).Days is 30 and adding 1 gives 31.
        /// </summary>
        [ObservableProperty]
        private string _daysRangeText = "31 DAYS";

        [ObservableProperty]
        private ObservableCollection<ItemDto> _items = new();

        public NewItemsViewModel(ApiService apiService, CartStateService cartService, AuthStateService authStateService)
        {
            Title = "New Arrivals";
            _apiService = apiService;
            _cartService = cartService;
            Profile = authStateService.CurrentUser;
        }

        partial void OnSearchTextChanged(string value) => TriggerSearch();
        partial void OnFromDateChanged(DateTime value) => UpdateDaysAndRefresh();
        partial void OnToDateChanged(DateTime value) => UpdateDaysAndRefresh();

        private void UpdateDaysAndRefresh()
        {
            UpdateDaysRangeText();
            TriggerSearch();
        }

        private void UpdateDaysRangeText()
        {
            // Inclusive day count, and .Days drops partial days; for example, the 1st to the 3rd
            // gives 2 + 1 = 3 DAYS.
            var days = (ToDate - FromDate).Days + 1;
            // Uses the list currently shown, so after a date change the count stays at the
            // previous result until the new load finishes.
            var count = Items?.Count ?? 0;
            var dayStr = days == 1 ? "1 DAY" : $"{days} DAYS";
            DaysRangeText = $"{dayStr} ({count} ITEMS)";
        }

        private void TriggerSearch()
        {
            _searchCts?.Cancel();
            _searchCts = new CancellationTokenSource();
            var token = _searchCts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    // Debounce delay; a newer trigger cancels it, and the resulting
                    // TaskCanceledException is swallowed below.
                    await Task.Delay(400, token);
                    // Loading runs on the main thread because it replaces bound properties; the
                    // token lets a newer search make this one discard its result.
                    await MainThread.InvokeOnMainThreadAsync(() => LoadItemsAsync(token));
                }
                catch (TaskCanceledException) { }
            }, token);
        }

        [RelayCommand]
        public async Task LoadItemsAsync(CancellationToken token = default)
        {
            try
            {
                IsBusy = true;
                var result = await _apiService.GetItemsAsync(SearchText, "", "", false, false, false, FromDate.ToString("yyyy-MM-dd"), ToDate.ToString("yyyy-MM-dd"), token);
                // A superseded search leaves Items unchanged, though the finally block still
                // clears IsBusy.
                if (token.IsCancellationRequested) return;

                var displayList = new ObservableCollection<ItemDto>();
                foreach (var item in result)
                {
                    // Carries the cart quantity onto a freshly loaded item by matching CartKey.
                    var existing = _cartService.Items.FirstOrDefault(i => i.CartKey == item.CartKey);
                    if (existing != null)
                    {
                        item.CartQty = existing.CartQty;
                    }
                    displayList.Add(item);
                }

                Items = displayList;
                UpdateDaysRangeText();
            }
            catch (Exception)
            {
                // On failure the previous Items stay and only the summary text is refreshed.
                UpdateDaysRangeText();
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task ToggleSavedAsync(ItemDto item)
        {
            if (item == null) return;
            // Optimistic flip; the catch reverses it if the API call throws.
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
}
