/*
 * Backs a helpdesk screen that lists the user's tickets, offers order IDs from the last six months
 * as references, and submits new tickets built from form fields. Tickets are filtered by status on
 * the server and by search text on the device. Choosing a reference order loads that order's
 * items. Items marked as selected are folded into the ticket's remarks when it is submitted. A
 * successful submit shows a popup, clears the form and reloads the list, while ViewDetails and
 * CloseDetailPopup switch a detail view on and off through SelectedTicket and
 * IsDetailPopupVisible.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using valtevik.Services;
using valtevik.Views.Popups;

namespace valtevik.ViewModels
{
    public partial class HelpdeskViewModel : BaseViewModel
    {
        private readonly ApiService _apiService;

        [ObservableProperty] private bool _isRefreshing;
        [ObservableProperty] private ObservableCollection<HelpdeskTicketDto> _tickets = new();
        [ObservableProperty] private HelpdeskTicketDto? _selectedTicket;
        [ObservableProperty] private ObservableCollection<string> _orderIds = new();

        /// <summary>
        /// Starts at "Open", so the first LoadTickets asks the server for open tickets only;
        /// ResetFilters restores this value.
        /// </summary>
        [ObservableProperty] private string _filterStatus = "Open";
        [ObservableProperty] private string _filterSearchText = "";

        /// <summary>
        /// "All" is the only entry that LoadTickets turns into a null status; every other entry is
        /// sent to the server as written.
        /// </summary>
        public List<string> Statuses { get; } = new() { "All", "Open", "In Progress", "Resolved", "Closed" };

        [ObservableProperty] private ObservableCollection<OrderItemDto> _orderItems = new();

        [ObservableProperty] private string _selectedSubject = "";
        [ObservableProperty] private string _selectedCategory = "";
        [ObservableProperty] private string _selectedPriority = "Medium";
        [ObservableProperty] private string _selectedOrderId = "";
        [ObservableProperty] private string _message = "";
        [ObservableProperty] private string _remarks = "";
        [ObservableProperty] private bool _isSuccessVisible;
        [ObservableProperty] private string _successTicketNo = "";
        [ObservableProperty] private bool _showOrderItems;
        /// <summary>
        /// Only ViewDetails sets this to true and only CloseDetailPopup sets it back to false.
        /// </summary>
        [ObservableProperty] private bool _isDetailPopupVisible;

        public List<string> Subjects { get; } = new()
        {
            "Shortage",
            "Damage",
            "Expired Item",
            "Rate Issue",
            "Scheme"
        };

        public List<string> Categories { get; } = new()
        {
            "Order Issue",
            "Payment / Outstanding",
            "Product Availability",
            "Delivery / Logistics",
            "Returns / Refunds",
            "Account / Login",
            "Other"
        };
        public List<string> Priorities { get; } = new() { "Low", "Medium", "High" };

        public HelpdeskViewModel(ApiService apiService, AuthStateService authStateService)
        {
            _apiService = apiService;
            // Profile and Title are inherited from BaseViewModel.
            Profile = authStateService.CurrentUser;
            Title = "Helpdesk";
        }

        [RelayCommand]
        public async Task LoadInitialData()
        {
            // Both loads run at the same time. LoadOrderIds swallows its own exceptions, so only a
            // LoadTickets failure can fault this task.
            await Task.WhenAll(
                LoadTickets(),
                LoadOrderIds()
            );
        }

        [RelayCommand]
        public async Task LoadTickets()
        {
            IsBusy = true;
            try
            {
                // Null is passed as the status for "All"; any other filter value goes through
                // unchanged.
                var status = FilterStatus == "All" ? null : FilterStatus;
                var tickets = await _apiService.GetTicketsAsync(status, null, null);

                // Local search filter (ticketNo, subject, category)
                if (!string.IsNullOrWhiteSpace(FilterSearchText))
                {
                    // Both sides are lowercased, so matching ignores case: the search "abc"
                    // matches the ticket number "TK-ABC12".
                    var search = FilterSearchText.ToLower();
                    tickets = tickets.Where(t =>
                        t.TicketNo.ToLower().Contains(search) ||
                        t.Subject.ToLower().Contains(search) ||
                        t.Category.ToLower().Contains(search)).ToList();
                }

                // The whole collection is replaced rather than edited in place, so bindings see
                // one property change.
                Tickets = new ObservableCollection<HelpdeskTicketDto>(tickets);
            }
            finally
            {
                IsBusy = false;
                // IsRefreshing is cleared in the finally block, so a bound refresh indicator stops
                // whether the load succeeds or throws.
                IsRefreshing = false;
            }
        }

        [RelayCommand]
        public void ResetFilters()
        {
            FilterStatus = "Open";
            FilterSearchText = "";
            // LoadTickets is not awaited, so ResetFilters returns before the reload has finished.
            LoadTickets();
        }

        [RelayCommand]
        public async Task LoadOrderIds()
        {
            try
            {
                // Last 6 months orders load karo (helpdesk ke liye)
                var from = DateTime.Now.AddMonths(-6).ToString("yyyy-MM-dd");
                // Both dates are local time in yyyy-MM-dd form. AddMonths clamps the day to the
                // end of the target month, so the 31st of a month can map to the 30th or the 28th.
                var to = DateTime.Now.ToString("yyyy-MM-dd");
                var orders = await _apiService.GetOrdersAsync(from, to, "", "", "");
                // Distinct keeps each order ID once, in the order it was first seen.
                OrderIds = new ObservableCollection<string>(orders.Select(o => o.OrderId).Distinct());
            }
            catch { }
        }

        // Jab user Ref Order ID select kare tab order ke items load karo
        partial void OnSelectedOrderIdChanged(string value)
        {
            // This branch catches both null and the "" that SubmitTicket assigns when it resets
            // the form.
            if (string.IsNullOrEmpty(value))
            {
                ShowOrderItems = false;
                OrderItems.Clear();
                return;
            }
            // Fire-and-forget from a synchronous change hook; LoadOrderItems drops the result of a
            // call whose order is no longer the selected one.
            LoadOrderItems(value);
        }

        private async Task LoadOrderItems(string orderId)
        {
            // The earlier order's items go at once, so their selections can't be submitted with
            // this order while it loads or after its load fails.
            ShowOrderItems = false;
            OrderItems.Clear();
            try
            {
                var (_, items) = await _apiService.GetOrderDetailAsync(orderId);
                // If the user picks order A and then order B, and A's response arrives last, A's
                // items are discarded here.
                if (orderId != SelectedOrderId) return;
                OrderItems = new ObservableCollection<OrderItemDto>(items);
                // The item section is shown only when the order has at least one item.
                ShowOrderItems = OrderItems.Any();
            }
            catch
            {
                // A failed load for an order that is no longer selected leaves the newer
                // selection's visibility alone.
                if (orderId == SelectedOrderId) ShowOrderItems = false;
            }
        }

        [RelayCommand]
        public async Task SubmitTicket()
        {
            // The order and priority are optional, and SelectedPriority defaults to "Medium". A
            // message of only spaces passes this check, because the test is IsNullOrEmpty.
            if (string.IsNullOrEmpty(SelectedSubject) ||
                string.IsNullOrEmpty(SelectedCategory) ||
                string.IsNullOrEmpty(Message))
            {
                await Shell.Current.DisplayAlert("Required",
                    "Please fill in Subject, Category and Message.", "OK");
                return;
            }

            IsBusy = true;
            try
            {
                // Selected items remarks bana lo
                var selectedItems = OrderItems.Where(i => i.IsSelected).ToList();
                // One line per selected item, sent after the typed Remarks; either may be empty.
                var itemsRemarks = string.Join("\n", selectedItems.Select(i =>
                    $"- {i.ItemName} (Qty: {i.Qty}): {i.UserRemarks}"));

                // Worked example: with Remarks "Late" and one selected item "Soap", Qty 2, remarks
                // "torn", the result is "Late\n- Soap (Qty: 2): torn". With empty Remarks, only
                // the item line is sent.
                var dto = new HelpdeskTicketDto
                {
                    Subject = SelectedSubject,
                    Category = SelectedCategory,
                    Priority = SelectedPriority,
                    Message = Message,
                    RefOrderId = SelectedOrderId,
                    Remarks = string.Join("\n", new[] { Remarks, itemsRemarks }.Where(r => !string.IsNullOrWhiteSpace(r)))
                };

                // If the submit fails, the error text is shown and the form keeps its values so
                // the user can send it again.
                var (success, ticketNo, error) = await _apiService.SubmitTicketAsync(dto);
                if (success)
                {
                    var popup = new HelpdeskSuccessPopup(ticketNo);
                    // The form is reset only after the popup task completes.
                    await Shell.Current.ShowPopupAsync(popup);
                    // Reset form
                    SelectedSubject = "";
                    SelectedCategory = "";
                    SelectedPriority = "Medium";
                    // When an order was chosen, clearing it runs OnSelectedOrderIdChanged, which
                    // hides and empties the item list.
                    SelectedOrderId = "";
                    Message = "";
                    Remarks = "";
                    // The reload keeps the current status and search filters, so the new ticket
                    // may not appear if it doesn't match them.
                    await LoadTickets();
                }
                else
                {
                    await Shell.Current.DisplayAlert("Error", error, "OK");
                }
            }
            finally { IsBusy = false; }
        }

        [RelayCommand]
        public void ViewDetails(HelpdeskTicketDto ticket)
        {
            // A null ticket passed from the binding is ignored.
            if (ticket == null) return;
            SelectedTicket = ticket;
            IsDetailPopupVisible = true;
        }

        [RelayCommand]
        public void CloseDetailPopup()
        {
            IsDetailPopupVisible = false;
            // The ticket is cleared after the popup is hidden, so the popup's bindings no longer
            // point at the old ticket.
            SelectedTicket = null;
        }
    }
}
