/*
 * Lists the customer's orders for a date range, a search text and a vendor, newest first. Each
 * filter's change handler runs LoadOrdersCommand, and IsBusy makes a call that arrives during a
 * running load return without loading. Vendors holds an "All Vendors" entry followed by the
 * server's list from InitializeAsync; when that list is missing, the loaded orders fill it from
 * their own vendor names. Choosing an order navigates to OrderDetailView with that order's id.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using valtevik.Services;
using valtevik.Views;

namespace valtevik.ViewModels
{
    public partial class OrdersViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;

        [ObservableProperty]
        private ObservableCollection<OrderSummaryDto> _orders = new();

        /// <summary>
        /// Both dates start at today, so the first load covers a single day.
        /// </summary>
        [ObservableProperty]
        private DateTime _fromDate = DateTime.Today;

        [ObservableProperty]
        private DateTime _toDate = DateTime.Today;

        [ObservableProperty]
        private string _searchText = string.Empty;

        [ObservableProperty]
        private ObservableCollection<VendorFilterDto> _vendors = new();

        [ObservableProperty]
        private VendorFilterDto _selectedVendor;

        public OrdersViewModel(ApiService apiService, AuthStateService authStateService)
        {
            _apiService = apiService;
            Title = "My Orders";
            Profile = authStateService.CurrentUser;
        }

        public async Task InitializeAsync()
        {
            // A count above 1 means real vendors sit behind the "All Vendors" entry. An empty or
            // failed fetch leaves the count at 0 or 1, so the next call tries again, unless the
            // orders loaded since added their vendors.
            if (Vendors.Count > 1) return;

            try
            {
                var vendorList = await _apiService.GetVendorsAsync();
                Vendors.Clear();
                Vendors.Add(new VendorFilterDto { Name = "All Vendors", Code = "" });
                foreach (var v in vendorList) Vendors.Add(v);
                // The first time through, SelectedVendor goes from null to the new entry, and its
                // change handler starts the first orders load; that is why the success path does
                // not load orders itself.
                SelectedVendor = Vendors[0];
            }
            // The orders still load, for all vendors, and report their own error.
            catch { LoadOrdersCommand.Execute(null); }
        }

        partial void OnFromDateChanged(DateTime value) => LoadOrdersCommand.Execute(null);
        partial void OnToDateChanged(DateTime value) => LoadOrdersCommand.Execute(null);
        
        /// <summary>
        /// Each change waits 500 ms and loads only if the text is still the same. Example: typing
        /// "a" then "ab" within half a second: the "a" wait ends, sees "ab" and skips, and only the
        /// "ab" wait loads.
        /// </summary>
        async partial void OnSearchTextChanged(string value) 
        {
            // Debounce search
            await Task.Delay(500);
            if (value == SearchText) 
                LoadOrdersCommand.Execute(null);
        }

        partial void OnSelectedVendorChanged(VendorFilterDto value) => LoadOrdersCommand.Execute(null);

        [RelayCommand]
        public async Task LoadOrdersAsync()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // Dates go out as yyyy-MM-dd. The "All Vendors" entry's empty code, or no
                // selection at all, means no vendor filter, and partner is always sent empty.
                var list = await _apiService.GetOrdersAsync(
                    FromDate.ToString("yyyy-MM-dd"),
                    ToDate.ToString("yyyy-MM-dd"),
                    SearchText,
                    SelectedVendor?.Code ?? "",
                    "");

                // Sorting happens here rather than on the server, so the view always shows the
                // newest order first.
                Orders = new ObservableCollection<OrderSummaryDto>(list.OrderByDescending(o => o.OrderDate));

                // Vendors are filled from the orders only while the list has no real vendors.
                // Matching is by code, so when one partner code appears with two names, only the
                // one first in name order is added.
                if (Vendors.Count <= 1 && list.Any())
                {
                    var distinctVendors = list.Select(o => new { o.PartnerCode, o.VendorName }).Distinct().OrderBy(v => v.VendorName);
                    foreach (var v in distinctVendors)
                    {
                        if (!Vendors.Any(existing => existing.Code == v.PartnerCode))
                            Vendors.Add(new VendorFilterDto { Name = v.VendorName, Code = v.PartnerCode });
                    }
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // An inner exception's text is appended so the alert shows the underlying cause as
                // well.
                if (ex.InnerException != null) message += $"\nInner: {ex.InnerException.Message}";
                await Shell.Current.DisplayAlert("Loading Failed", $"The server returned an error while fetching your orders:\n\n{message}", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task GoToDetailAsync(OrderSummaryDto order)
        {
            if (order == null) return;
            // The route is relative; OrderDetailViewModel receives the id through its OrderId
            // query property.
            await Shell.Current.GoToAsync($"OrderDetailView?OrderId={order.OrderId}");
        }

        /// <summary>
        /// Cancelling the popup gives null and keeps the current vendor.
        /// </summary>
        [RelayCommand]
        public async Task SelectVendorAsync()
        {
            var result = await Shell.Current.ShowPopupAsync(new VendorSelectionPopup(Vendors));
            if (result is VendorFilterDto vendor)
                SelectedVendor = vendor;
        }
    }
}
