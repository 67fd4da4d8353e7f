/*
 * Loads a billing summary for a date range on the Reports page. The range starts at the first day
 * of the current month and ends today. Changing either end runs LoadSummaryCommand, which sends
 * both dates to ApiService in yyyy-MM-dd form and replaces Summary with the result. A failed load
 * shows an alert.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using valtevik.Services;

namespace valtevik.ViewModels;

public partial class ReportsViewModel : BaseViewModel
{
    private readonly ApiService _apiService;

    [ObservableProperty]
    private DateTime _fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    [ObservableProperty]
    private DateTime _toDate = DateTime.Today;

    [ObservableProperty]
    private BillingSummaryDto _summary = new();

    public ReportsViewModel(ApiService apiService, AuthStateService authStateService)
    {
        Title = "Reports";
        _apiService = apiService;
        Profile = authStateService.CurrentUser;
    }

    /// <summary>
    /// While a load is already running, the IsBusy guard in LoadSummaryAsync makes this call return
    /// without loading.
    /// </summary>
    partial void OnFromDateChanged(DateTime value) => LoadSummaryCommand.Execute(null);
    partial void OnToDateChanged(DateTime value) => LoadSummaryCommand.Execute(null);

    [RelayCommand]
    public async Task LoadSummaryAsync()
    {
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            Summary = await _apiService.GetBillingSummaryAsync(FromDate.ToString("yyyy-MM-dd"), ToDate.ToString("yyyy-MM-dd"));
        }
        catch (Exception ex)
        {
            // A load cut short by signing out has no shell left to report to.
            if (Shell.Current is Shell shell)
                await shell.DisplayAlert("Loading Failed", ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }
}
