/*
 * Loads the outstanding totals and the open-invoice list together, then groups the invoices by
 * vendor for display. Search changes wait half a second and rerun the load on the main thread; the
 * totals are fetched with no filters, so only the list follows the search. Each
 * OutstandingVendorGroup is itself the list of one vendor's invoices, carrying the vendor name and
 * the sum of their balances.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using valtevik.Services;

namespace valtevik.ViewModels
{
    public partial class OutstandingViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;

        [ObservableProperty]
        private decimal _totalOutstanding;

        [ObservableProperty]
        private decimal _overdueAmount;

        [ObservableProperty]
        private decimal _dueSoonAmount;

        [ObservableProperty]
        private ObservableCollection<OutstandingDto> _outstanding = new();

        [ObservableProperty]
        private ObservableCollection<OutstandingDto> _outstandingInvoices = new();

        [ObservableProperty]
        private ObservableCollection<OutstandingVendorGroup> _vendorGroups = new();

        [ObservableProperty]
        private string _searchText = string.Empty;

        public OutstandingViewModel(ApiService apiService)
        {
            _apiService = apiService;
            Title = "Outstanding Invoices";
        }

        /// <summary>
        /// The continuation runs off the UI thread, so the command is sent to the main thread; the
        /// captured value skips the load when the text has changed again within the 500 ms.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            // Debounce search
            Task.Delay(500).ContinueWith(_ =>
            {
                if (value == SearchText)
                    MainThread.BeginInvokeOnMainThread(() => LoadOutstandingCommand.Execute(null));
            });
        }

        [RelayCommand]
        public async Task LoadOutstandingAsync()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                var summaryTask = _apiService.GetOutstandingTotalsAsync();
                var listTask = _apiService.GetOutstandingsAsync("", "", SearchText);

                // Both requests run at once. If either fails, awaiting rethrows and no property
                // below is updated, so the totals and the list never come from different loads.
                await Task.WhenAll(summaryTask, listTask);

                var summary = await summaryTask;
                TotalOutstanding = summary.TotalOutstanding;
                OverdueAmount = summary.OutstandingOverdue;
                DueSoonAmount = summary.OutstandingDueSoon;

                var listResult = await listTask;
                Outstanding = new ObservableCollection<OutstandingDto>(listResult);
                // Both properties point to the same collection instance.
                OutstandingInvoices = Outstanding;

                // Group by Vendor
                var grouped = listResult.GroupBy(o => o.VendorName)
                                        .OrderByDescending(g => g.Sum(o => o.BalanceAmount))
                                        .Select(g => new OutstandingVendorGroup(g.Key, g));
                                        
                VendorGroups = new ObservableCollection<OutstandingVendorGroup>(grouped);

                System.Diagnostics.Debug.WriteLine($"[OutstandingViewModel] Outstanding list count: {Outstanding.Count}");
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                if (ex.InnerException != null) message += $"\nInner: {ex.InnerException.Message}";
                System.Diagnostics.Debug.WriteLine($"[OutstandingViewModel] Loading Error: {ex}");
                await Shell.Current.DisplayAlert("Loading Failed", $"Failed to fetch outstanding data:\n\n{message}", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Derives from List so that a view can treat each group as its list of invoices; Invoices
    /// returns the group itself. The total is computed once, at construction, so later changes to
    /// the list do not update TotalVendorBalance.
    /// </summary>
    public class OutstandingVendorGroup : List<OutstandingDto>
    {
        public string VendorName { get; private set; }
        public decimal TotalVendorBalance { get; private set; }
        public IEnumerable<OutstandingDto> Invoices => this;

        public OutstandingVendorGroup(string name, IEnumerable<OutstandingDto> invoices) : base(invoices)
        {
            VendorName = name;
            TotalVendorBalance = invoices.Sum(i => i.BalanceAmount);
        }
    }
}
