/*
 * Checks OutstandingView: vendor groups with overall, overdue and due-soon totals, per-vendor
 * balances and bills, search, and pull-to-refresh.
 */
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class OutstandingTests
{
    [Fact]
    public async Task Outstanding_shows_totals_and_bills_by_vendor_searches_and_refreshes()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync();
        var page = await run.GoToAsync<OutstandingView>("//outstanding");
        var vm = (OutstandingViewModel)page.BindingContext;

        await AppRun.Until(() => vm.VendorGroups.Count == 3);
        // Three totals from the loaded bills: overall 8817.25, overdue 3393.25, due soon 3234.00.
        Assert.Equal((8817.25m, 3393.25m, 3234.00m), (vm.TotalOutstanding, vm.OverdueAmount, vm.DueSoonAmount));
        var sahyadri = vm.VendorGroups.Single(g => g.VendorName == "Sahyadri Pharma Distributors");
        Assert.Equal(2531.25m, sahyadri.TotalVendorBalance);
        Assert.Equal(new[] { "SPD-B-0412", "SPD-B-0468" }, sahyadri.Select(b => b.BillNo));

        // The search leaves one vendor group with its two bills.
        AppRun.Views<SearchBar>(page).Single().Text = "DMA";
        await AppRun.Until(() => vm.VendorGroups.Count == 1 && vm.VendorGroups[0].Count == 2);
        Assert.Equal("Deccan Medico Agencies", vm.VendorGroups[0].VendorName);

        var refresh = AppRun.Views<RefreshView>(page).Single();
        // Setting IsRefreshing on the RefreshView starts a reload; it must turn off again and show
        // all three groups, sorted by name.
        refresh.IsRefreshing = true;
        await AppRun.Until(() => !refresh.IsRefreshing && vm.VendorGroups.Count == 3);
        Assert.Equal(vm.VendorGroups.Select(g => g.VendorName).Order(), vm.VendorGroups.Select(g => g.VendorName));
    }
}
