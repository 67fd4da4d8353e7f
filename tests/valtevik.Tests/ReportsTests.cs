/*
 * Opens ReportsView from the bottom bar's reports tile and checks its billing summary against the
 * server's orders for three date ranges, each changed through the date popups.
 */
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class ReportsTests
{
    [Fact]
    public async Task The_reports_tile_opens_the_billing_summary_of_the_orders_in_range_and_the_date_popups_change_it()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();
        var bar = AppRun.Views<DraggableBottomBar>(shell.CurrentPage).Single();

        // The reports tile is a Border with its own tap recognizer in the bar.
        var tile = AppRun.Views<Border>(bar).SelectMany(b => b.GestureRecognizers).OfType<TapGestureRecognizer>().Single(t => Equals(t.CommandParameter, "reports"));
        tile.Command.Execute(tile.CommandParameter);
        var page = await AppRun.WaitFor(() => shell.CurrentPage as ReportsView);
        var vm = (ReportsViewModel)page.BindingContext;

        // Fetches the range's orders from the server and waits until the summary's count and total
        // match, then compares the vendor names and requires each vendor's outstanding to be above
        // zero.
        async Task ShowsOrdersBetween(DateTime from, DateTime to)
        {
            var orders = (await run.ServerGetAsync($"/api/orders?from_date={from:yyyy-MM-dd}&to_date={to:yyyy-MM-dd}")).EnumerateArray().ToList();
            await AppRun.Until(() => vm.Summary.OrderCount == orders.Count && vm.Summary.Vendors.Count > 0 && vm.Summary.TotalAmount == orders.Sum(o => o.GetProperty("Amount").GetDecimal()));
            Assert.Equal(orders.Select(o => o.GetProperty("VendorName").GetString()).Distinct().Order(), vm.Summary.Vendors.Select(v => v.VendorName).Order());
            Assert.All(vm.Summary.Vendors, v => Assert.True(v.Outstanding > 0));
        }

        // The default range runs from the first of the current month to today.
        await ShowsOrdersBetween(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today);
        await run.PickDateAsync(page, "From", DateTime.Today.AddDays(-30));
        await ShowsOrdersBetween(DateTime.Today.AddDays(-30), DateTime.Today);
        await run.PickDateAsync(page, "To", DateTime.Today.AddDays(-20));
        await ShowsOrdersBetween(DateTime.Today.AddDays(-30), DateTime.Today.AddDays(-20));
    }
}
