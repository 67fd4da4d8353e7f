/*
 * Shows one order's summary and its lines. Shell navigation sets OrderId from the "OrderId" query
 * value, its change handler runs LoadDetailsCommand, and the load replaces Summary and Items with
 * the result of ApiService.GetOrderDetailAsync; a failure shows an alert and leaves the previous
 * values in place.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using valtevik.Services;

namespace valtevik.ViewModels
{
    [QueryProperty(nameof(OrderId), "OrderId")]
    public partial class OrderDetailViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;

        [ObservableProperty]
        private string _orderId = string.Empty;

        [ObservableProperty]
        private OrderSummaryDto _summary;

        [ObservableProperty]
        private ObservableCollection<OrderItemDto> _items = new();

        public OrderDetailViewModel(ApiService apiService, AuthStateService authStateService)
        {
            _apiService = apiService;
            Title = "Order Preview";
            Profile = authStateService.CurrentUser;
        }

        /// <summary>
        /// An empty id, such as the initial value, loads nothing; navigating again with the same id
        /// raises no change, so the details are not reloaded.
        /// </summary>
        partial void OnOrderIdChanged(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                LoadDetailsCommand.Execute(null);
            }
        }

        [RelayCommand]
        public async Task LoadDetailsAsync()
        {
            // While a load is running, a further call returns at once without loading.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                var result = await _apiService.GetOrderDetailAsync(OrderId);
                Summary = result.summary;
                // A new collection replaces the old one, so the view gets one property change
                // instead of one per item.
                Items = new ObservableCollection<OrderItemDto>(result.items);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", $"Failed to load order details: {ex.Message}", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        public async Task GoBackAsync()
        {
            await Shell.Current.GoToAsync("..");
        }
    }
}
