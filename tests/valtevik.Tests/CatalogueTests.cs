/*
 * Covers two catalogue pages reached by route names. NewItemsView lists items by creation date and
 * search and toggles saved items; CompanyMasterView lists manufacturer groups, filters and expands
 * them and adds to the cart. Server-side effects are confirmed through ServerGetAsync, which signs
 * in as a separate client of the same user.
 */
using valtevik.Services;
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class CatalogueTests
{
    [Fact]
    public async Task New_items_lists_the_items_created_in_the_range_and_toggles_saved()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync();
        var page = await run.GoToAsync<NewItemsView>("NewItemsView");
        var vm = (NewItemsViewModel)page.BindingContext;
        // The header text embeds the live item count, so the probe builds the expected text from
        // vm.Items.Count.
        await AppRun.Until(() => vm.Items.Count > 6 && vm.DaysRangeText == $"31 DAYS ({vm.Items.Count} ITEMS)");

        // A start date seven days back gives an inclusive range of 8 days, today minus 7 through
        // today.
        AppRun.Views<DatePicker>(page).First().Date = DateTime.Today.AddDays(-7);
        await AppRun.Until(() => vm.DaysRangeText == "8 DAYS (6 ITEMS)");
        Assert.All(vm.Items, i => Assert.True(DateTime.Parse(i.CreationDate) >= DateTime.Today.AddDays(-7)));

        // The search narrows within the chosen date range: 6 items become 4.
        AppRun.Views<SearchBar>(page).Single().Text = "tab";
        await AppRun.Until(() => vm.DaysRangeText == "8 DAYS (4 ITEMS)");

        var item = vm.Items[0];
        await vm.ToggleSavedCommand.ExecuteAsync(item);
        Assert.True(item.IsSaved);
        var saved = await run.ServerGetAsync("/api/items?saved=1");
        Assert.Contains(saved.EnumerateArray(), i => i.GetProperty("name").GetString() == item.Name && i.GetProperty("partnerCode").GetString() == item.PartnerCode);
    }

    [Fact]
    public async Task Company_master_pages_manufacturers_searches_expands_and_adds_to_the_cart()
    {
        var run = await AppRun.StartAsync();
        await run.SignInAsync("bharat", "bharat@123");
        var page = await run.GoToAsync<CompanyMasterView>("CompanyMasterView");
        var vm = (CompanyMasterViewModel)page.BindingContext;

        // Six groups, sorted by name, all in the first page, so HasMoreManufacturers is false.
        await AppRun.Until(() => vm.ManufacturerGroups.Count == 6);
        Assert.Equal(vm.ManufacturerGroups.Select(g => g.Name).Order(), vm.ManufacturerGroups.Select(g => g.Name));
        Assert.False(vm.HasMoreManufacturers);

        // The filter applies without a wait, and "CIP" in upper case still leaves only Cipla.
        AppRun.Views<SearchBar>(page).Single().Text = "CIP";
        var cipla = Assert.Single(vm.ManufacturerGroups);
        Assert.Equal("Cipla", cipla.Name);

        await vm.ToggleGroupCommand.ExecuteAsync(cipla);
        Assert.True(cipla.IsExpanded);
        Assert.NotEmpty(cipla.Items);
        Assert.All(cipla.Items, i => Assert.Equal("Cipla", i.Manufacturer));

        var item = cipla.Items[0];
        // Adding an item to the cart clears the search text, which brings all six groups back.
        await vm.IncreaseQtyCommand.ExecuteAsync(item);
        Assert.Equal("", vm.SearchText);
        Assert.Equal(6, vm.ManufacturerGroups.Count);
        var cart = (CartStateService)run.Host.Services.GetService(typeof(CartStateService))!;
        Assert.Equal(1, cart.Items.Single(i => i.CartKey == item.CartKey).CartQty);
        var serverCart = await run.ServerGetAsync("/api/cart", "bharat", "bharat@123");
        Assert.Equal(item.Name, serverCart.EnumerateArray().Single().GetProperty("name").GetString());

        // With the server session ended, the reload must reset IsRefreshing and show an Error
        // alert carrying the server's reason.
        await run.EndSessionAsync();
        vm.IsRefreshing = true;
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.False(vm.IsRefreshing);
        Assert.Contains(run.Host.Alerts, a => a.Title == "Error" && a.Message.Contains("Session expired"));
    }
}
