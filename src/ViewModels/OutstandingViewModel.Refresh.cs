/*
 * Fetches the current user's outstanding bills, totals the bill and balance amounts, and groups
 * the bills by vendor name for display. A private flag drops calls that arrive while a fetch is
 * still running. The first load shows the busy indicator, and later loads show the refresh
 * indicator instead. Errors are shown as an alert, and every flag is reset whatever the outcome.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using valtevik.Services;

namespace valtevik.ViewModels;

public partial class OutstandingViewModel : BaseViewModel
{
    [ObservableProperty]
    private decimal _totalBillAmount;

    [ObservableProperty]
    private decimal _totalBalanceAmount;

    private bool _isFetching;

    [ObservableProperty]
    private bool _isRefreshing = false;

    public OutstandingViewModel(ApiService apiService, AuthStateService authStateService)
    {
        Title = "Outstanding Balance";
        _apiService = apiService;
        Profile = authStateService.CurrentUser;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        // Ignores a second trigger, such as a pull-to-refresh during the initial load, so two
        // fetches never clear and refill VendorGroups at the same time.
        if (_isFetching) return;
        try
        {
            _isFetching = true;
            if (VendorGroups.Count == 0) IsBusy = true;
            else IsRefreshing = true;

            var items = await _apiService.GetOutstandingsAsync(null, null);
            // Clearing happens only after the fetch returns, so if the call throws, the previously
            // shown groups and totals stay on screen.
            VendorGroups.Clear();
            TotalBillAmount = TotalBalanceAmount = 0;
            if (items != null && items.Any())
            {
                TotalBillAmount = items.Sum(i => i.BillAmount);
                TotalBalanceAmount = items.Sum(i => i.BalanceAmount);

                // Bills sharing a vendor name form one group, and groups are added in ascending
                // vendor name order, for example vendors "B" and "A" appear as A, then B.
                var groups = items
                    .GroupBy(i => i.VendorName)
                    .Select(g => new OutstandingVendorGroup(g.Key, g.ToList()))
                    .OrderBy(g => g.VendorName);

                foreach (var group in groups)
                    VendorGroups.Add(group);
            }
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Loading Failed", $"Failed to fetch outstanding data:\n\n{ex.Message}", "OK");
        }
        finally
        {
            // Runs on success, on an empty result and after an error alert, so the indicators
            // never stay on and later refreshes are not blocked.
            _isFetching = false;
            IsBusy = false;
            IsRefreshing = false;
        }
    }
}
