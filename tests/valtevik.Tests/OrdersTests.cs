/*
 * Tests the Orders tab: a chosen date range, newest-first ordering, search and vendor narrowing,
 * opening an order's detail and back, and the alert when the server session has ended. The first
 * two tests share a helper that signs in and sets the From date a month back through
 * DateSelectionPopup.
 */
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class OrdersTests
{
    /// <summary>
    /// Returns the run, the page and its view model with five orders loaded for the last 30 days.
    /// </summary>
    private static async Task<(AppRun Run, OrdersView Page, OrdersViewModel Vm)> OpenOrdersFromAMonthAgoAsync()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync();
        var page = await run.GoToAsync<OrdersView>("//orders");
        var vm = (OrdersViewModel)page.BindingContext;
        // A date picked while the first load runs would be dropped, as the view model drops any filter change then.
        await AppRun.Until(() => vm.Vendors.Count == 4 && vm.SelectedVendor != null && !vm.LoadOrdersCommand.IsRunning);

        // Picking 30 days back widens the default range so that all five orders are listed.
        var from = DateTime.Today.AddDays(-30);
        await run.PickDateAsync(page, "From", from);
        await AppRun.Until(() => vm.FromDate == from && vm.Orders.Count == 5);
        return (run, page, vm);
    }

    [Fact]
    public async Task Orders_in_a_date_range_list_newest_first_and_narrow_by_search_and_vendor()
    {
        var (run, page, vm) = await OpenOrdersFromAMonthAgoAsync();
        // Ids run newest first, from SO-1005 down to SO-1001.
        Assert.Equal(new[] { "SO-1005", "SO-1004", "SO-1003", "SO-1002", "SO-1001" }, vm.Orders.Select(o => o.OrderId));

        AppRun.Views<SearchBar>(page).Single().Text = "SO-1003";
        await AppRun.Until(() => vm.Orders.Count == 1 && vm.Orders[0].OrderId == "SO-1003");
        AppRun.Views<SearchBar>(page).Single().Text = "";
        await AppRun.Until(() => vm.Orders.Count == 5);

        // Closing the vendor popup with null keeps All Vendors selected.
        var choosing = vm.SelectVendorCommand.ExecuteAsync(null);
        var vendors = await run.PopupAsync<VendorSelectionPopup>();
        vendors.Close(null);
        await choosing;
        Assert.Equal("All Vendors", vm.SelectedVendor.Name);

        choosing = vm.SelectVendorCommand.ExecuteAsync(null);
        vendors = await run.PopupAsync<VendorSelectionPopup>();
        // Choosing vendor V01 leaves its two orders, still newest first, and the button text shows
        // the vendor's name.
        vendors.Close(vm.Vendors.Single(v => v.Code == "V01"));
        await choosing;
        await AppRun.Until(() => vm.Orders.Select(o => o.OrderId).SequenceEqual(new[] { "SO-1004", "SO-1001" }));
        Assert.Equal(vm.SelectedVendor.Name, AppRun.Views<Button>(page).Single(b => b.Command == vm.SelectVendorCommand).Text);
    }

    [Fact]
    public async Task Tapping_an_order_opens_its_lines_and_back_returns()
    {
        var (run, _, vm) = await OpenOrdersFromAMonthAgoAsync();
        var shell = (AppShell)run.Page!;

        await vm.GoToDetailCommand.ExecuteAsync(vm.Orders.Single(o => o.OrderId == "SO-1003"));
        var detail = await AppRun.WaitFor(() => shell.CurrentPage as OrderDetailView);
        var detailVm = (OrderDetailViewModel)detail.BindingContext;
        await AppRun.Until(() => detailVm.Items.Count > 0);
        Assert.Equal("SO-1003", detailVm.Summary.OrderId);
        // The detail lines must match the summary: one line per counted item, and amounts that add
        // up to the order amount.
        Assert.Equal(detailVm.Summary.NoOfItems, detailVm.Items.Count);
        Assert.Equal(detailVm.Summary.Amount, detailVm.Items.Sum(i => i.Amount));

        await detailVm.GoBackCommand.ExecuteAsync(null);
        await AppRun.WaitFor(() => shell.CurrentPage as OrdersView);
    }

    [Fact]
    public async Task Orders_show_the_server_reason_when_the_session_has_ended()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync();
        // The session is ended on the server before the tab is opened, so the first load fails.
        await run.EndSessionAsync();

        await run.GoToAsync<OrdersView>("//orders");
        await AppRun.Until(() => run.Host.Alerts.Any(a => a.Title == "Loading Failed"));

        var alert = run.Host.Alerts.Single(a => a.Title == "Loading Failed");
        Assert.Contains("Session expired. Please log in again.", alert.Message);
    }
}
