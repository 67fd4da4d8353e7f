/*
 * Exercises HelpdeskView: the ticket list with its status and search filters, the details panel,
 * and raising a ticket. A submission without a subject is refused with an alert and reaches no
 * server. A complete one links an order, carries per-item and general remarks, and shows its
 * number in HelpdeskSuccessPopup. The stored ticket is then read back from the server.
 */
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

        // The default Open filter shows one ticket, and five order ids are offered for a new
        // ticket.
        await AppRun.Until(() => vm.Tickets.Count == 1 && vm.OrderIds.Count == 5);
        Assert.Equal("TKT-1001", vm.Tickets[0].TicketNo);
        vm.FilterStatus = "All";
        await AppRun.Until(() => vm.Tickets.Count == 2);
        // Search text only takes effect when LoadTicketsCommand runs, so the test runs it and
        // checks at once.
        vm.FilterSearchText = "dam";
        await vm.LoadTicketsCommand.ExecuteAsync(null);
        Assert.Equal("TKT-1002", Assert.Single(vm.Tickets).TicketNo);
        var list = AppRun.Views<CollectionView>(page).First();
        // The row is built from the list's ItemTemplate, given the ticket and the list as parent,
        // and its tap command is run as a tap would, which should open the details grid.
        var row = (View)list.ItemTemplate.CreateContent();
        row.BindingContext = vm.Tickets[0];
        row.Parent = list;
        var tap = row.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
        tap.Command.Execute(tap.CommandParameter);
        // The details grid is the only Grid on the page that has gesture recognizers.
        var details = AppRun.Views<Grid>(page).Single(g => g.GestureRecognizers.Count > 0);
        Assert.True(details.IsVisible);
        var shown = AppRun.Views<Label>(details).Select(l => l.Text).ToList();
        Assert.Subset(shown.ToHashSet(), new HashSet<string> { "TKT-1002", "Damage", "Two bottles of Ambroxol Cough Syrup arrived broken.", "SO-1003", "Replacement sent with the next delivery; credit note CN-221 issued." });
        AppRun.Views<Button>(details).Single(b => b.Text == "Close").SendClicked();
        Assert.False(details.IsVisible);
        vm.ResetFiltersCommand.Execute(null);
        await AppRun.Until(() => vm.FilterStatus == "Open" && vm.Tickets.Count == 1);

        AppRun.Views<Button>(page).Single(b => b.Text == "New Ticket").SendClicked();
        vm.SelectedCategory = "Order Issue";
        vm.Message = "Strips missing";
        var refused = vm.SubmitTicketCommand.ExecuteAsync(null);
        // The alert is awaited before the command itself, and the server still holds just the two
        // earlier tickets.
        await AppRun.Until(() => run.Host.Alerts.Any(a => a.Title == "Required"));
        await refused;
        Assert.Equal(2, (await run.ServerGetAsync("/api/tickets")).GetArrayLength());

        vm.SelectedSubject = "Shortage";
        vm.SelectedOrderId = vm.OrderIds.First(id => id != "SO-1003");
        await AppRun.Until(() => vm.ShowOrderItems);
        // Choosing another order must clear the items ticked under the previous one.
        vm.OrderItems[0].IsSelected = true;
        vm.SelectedOrderId = "SO-1003";
        Assert.DoesNotContain(vm.OrderItems, i => i.IsSelected);
        await AppRun.Until(() => vm.ShowOrderItems);
        vm.OrderItems[0].IsSelected = true;
        vm.OrderItems[0].UserRemarks = "2 strips short";
        vm.Remarks = "Call before delivery";
        // Submission finishes only after the popup's Done, so it is awaited after the button
        // press.
        var submitting = vm.SubmitTicketCommand.ExecuteAsync(null);
        var success = await run.PopupAsync<HelpdeskSuccessPopup>();
        var ticketNo = AppRun.Views<Label>(success).Single(l => l.Text?.StartsWith("TKT-") == true).Text;
        AppRun.Views<Button>(success).Single(b => b.Text == "Done").SendClicked();
        await submitting;

        Assert.Contains(vm.Tickets, t => t.TicketNo == ticketNo);
        var stored = (await run.ServerGetAsync("/api/tickets")).EnumerateArray().Single(t => t.GetProperty("TicketNo").GetString() == ticketNo);
        Assert.Equal("SO-1003", stored.GetProperty("RefOrderId").GetString());
        // The item remark and the general remark both end up in the stored Remarks text.
        Assert.Contains("2 strips short", stored.GetProperty("Remarks").GetString());
        Assert.Contains("Call before delivery", stored.GetProperty("Remarks").GetString());
    }
}
