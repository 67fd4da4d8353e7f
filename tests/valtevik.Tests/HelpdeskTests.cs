using valtevik.ViewModels;
using valtevik.Views;
using valtevik.Views.Popups;

namespace valtevik.Tests;

public class HelpdeskTests
{
    [Fact]
    public async Task Helpdesk_filters_tickets_and_raises_a_ticket_with_item_remarks_but_refuses_one_without_subject()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync();
        var page = await run.GoToAsync<HelpdeskView>("helpdesk");
        var vm = (HelpdeskViewModel)page.BindingContext;

        await AppRun.Until(() => vm.Tickets.Count == 1 && vm.OrderIds.Count == 5);
        Assert.Equal("TKT-1001", vm.Tickets[0].TicketNo);
        vm.FilterStatus = "All";
        await AppRun.Until(() => vm.Tickets.Count == 2);
        vm.FilterSearchText = "dam";
        await vm.LoadTicketsCommand.ExecuteAsync(null);
        Assert.Equal("TKT-1002", Assert.Single(vm.Tickets).TicketNo);
        vm.ViewDetailsCommand.Execute(vm.Tickets[0]);
        Assert.Contains(AppRun.Views<Label>(page), l => l.Text == "Damage" && l.IsVisible);
        vm.CloseDetailPopupCommand.Execute(null);
        vm.ResetFiltersCommand.Execute(null);
        await AppRun.Until(() => vm.FilterStatus == "Open" && vm.Tickets.Count == 1);

        AppRun.Views<Button>(page).Single(b => b.Text == "New Ticket").SendClicked();
        vm.SelectedCategory = "Order Issue";
        vm.Message = "Strips missing";
        var refused = vm.SubmitTicketCommand.ExecuteAsync(null);
        await AppRun.Until(() => run.Host.Alerts.Any(a => a.Title == "Required"));
        await refused;
        Assert.Equal(2, (await run.ServerGetAsync("/api/tickets")).GetArrayLength());

        vm.SelectedSubject = "Shortage";
        vm.SelectedOrderId = "SO-1003";
        await AppRun.Until(() => vm.ShowOrderItems);
        vm.OrderItems[0].IsSelected = true;
        vm.OrderItems[0].UserRemarks = "2 strips short";
        var submitting = vm.SubmitTicketCommand.ExecuteAsync(null);
        var success = await run.PopupAsync<HelpdeskSuccessPopup>();
        var ticketNo = AppRun.Views<Label>(success).Single(l => l.Text?.StartsWith("TKT-") == true).Text;
        AppRun.Views<Button>(success).Single(b => b.Text == "Done").SendClicked();
        await submitting;

        Assert.Contains(vm.Tickets, t => t.TicketNo == ticketNo);
        var stored = (await run.ServerGetAsync("/api/tickets")).EnumerateArray().Single(t => t.GetProperty("TicketNo").GetString() == ticketNo);
        Assert.Equal("SO-1003", stored.GetProperty("RefOrderId").GetString());
        Assert.Contains("2 strips short", stored.GetProperty("Remarks").GetString());
    }
}
