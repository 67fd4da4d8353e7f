/*
 * Loads ads from the API, keeps only those with AdType "Promo", and advances CurrentAdPosition
 * through them on a five-second timer. Commands navigate to other shell routes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using valtevik.Services;

namespace valtevik.ViewModels
{
    public partial class DashboardViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;

        [ObservableProperty]
        private ObservableCollection<AdDto> _ads = new();

        [ObservableProperty]
        private int _currentAdPosition;

        private bool _adTimerStarted;

        public DashboardViewModel(ApiService apiService)
        {
            Title = "Dashboard";
            _apiService = apiService;
        }

        public async Task InitializeAsync()
        {
            await LoadAdsAsync();
        }

        private async Task LoadAdsAsync()
        {
            try
            {
                var ads = await _apiService.GetAdsAsync();
                // Assigns a new collection rather than filling the old one, so bindings are
                // notified through the generated Ads property.
                Ads = new ObservableCollection<AdDto>(ads.Where(a => a.AdType == "Promo"));
                StartAdTimer();
            }
            catch (Exception)
            {
            }
        }

        private void StartAdTimer()
        {
            // No timer is started for zero or one ad, and the flag stops repeated loads from
            // starting a second timer.
            if (Ads.Count <= 1 || _adTimerStarted) return;
            _adTimerStarted = true;

            // Returning true keeps the timer running every five seconds; it starts once per view
            // model, and goes on with the ads each later InitializeAsync loads.
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (Ads.Count > 1)
                {
                    // With three ads, position 2 wraps to (2 + 1) % 3 = 0.
                    CurrentAdPosition = (CurrentAdPosition + 1) % Ads.Count;
                }
                return true;
            });
        }

        [RelayCommand]
        private async Task GoToNewItems()
        {
            await Shell.Current.GoToAsync("NewItemsView");
        }

        [RelayCommand]
        private async Task GoToCompanyMaster()
        {
            await Shell.Current.GoToAsync("CompanyMasterView");
        }

        [RelayCommand]
        private async Task GoToHelpdesk()
        {
            await Shell.Current.GoToAsync("helpdesk");
        }
    }
}
