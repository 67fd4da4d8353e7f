/*
 * Tests the Products page shown after sign-in: loading, search suggestions, cart quantity changes,
 * saving an item and the ad carousel. Each quantity change and saved toggle is checked in the
 * app's CartStateService and on the server. A second test checks that lowering a line to zero
 * removes it everywhere.
 */
using valtevik.Services;
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class ProductsTests
{
    [Fact]
    public async Task Products_lists_searches_adds_to_the_cart_saves_and_rotates_ads()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();
        var page = (InventoryView)shell.CurrentPage;
        var vm = (InventoryViewModel)page.BindingContext;
        var carousel = AppRun.Views<CarouselView>(page).Single();

        await AppRun.Until(() => vm.Items.Count == 14);
        Assert.All(vm.CurrentAds, ad => Assert.Equal("Home", ad.AdType));
        var azithromycin = vm.Items.Single(i => i.CartKey == "AZI500_V01");
        // Azithromycin starts at quantity 2, taken from the server cart at load.
        Assert.Equal(2, azithromycin.CartQty);

        AppRun.Views<SearchBar>(page).Single().Text = "para";
        await AppRun.Until(() => vm.Suggestions.SequenceEqual(new[] { "Paracetamol 500mg Tab" }));

        // Picking a suggestion clears the suggestions and lists the item from both of its vendors.
        await vm.SelectSuggestionCommand.ExecuteAsync("Paracetamol 500mg Tab");
        Assert.Empty(vm.Suggestions);
        Assert.Equal(new[] { "PCM500_V01", "PCM500_V02" }, vm.Items.Select(i => i.CartKey).Order());

        var paracetamol = vm.Items.Single(i => i.CartKey == "PCM500_V01");
        // Up, up, down from zero: 0 → 1 → 2 → 1.
        await vm.IncreaseQtyCommand.ExecuteAsync(paracetamol);
        await vm.IncreaseQtyCommand.ExecuteAsync(paracetamol);
        await vm.DecreaseQtyCommand.ExecuteAsync(paracetamol);
        await vm.ToggleSavedCommand.ExecuteAsync(paracetamol);

        var cart = (CartStateService)run.Host.Services.GetService(typeof(CartStateService))!;
        Assert.Equal(1, cart.Items.Single(i => i.CartKey == "PCM500_V01").CartQty);
        var serverCart = await run.ServerGetAsync("/api/cart");
        // The server cart keys the line by itemAlterCode, PCM500.
        Assert.Equal(1, serverCart.EnumerateArray().Single(i => i.GetProperty("itemAlterCode").GetString() == "PCM500").GetProperty("cartQty").GetInt32());
        var saved = await run.ServerGetAsync("/api/items?saved=1");
        Assert.Contains(saved.EnumerateArray(), i => i.GetProperty("itemAlterCode").GetString() == "PCM500" && i.GetProperty("partnerCode").GetString() == "V01");

        var shown = carousel.ItemsSource;
        // Rotation assigns a new List each time, so a change is detected by reference; each set
        // holds one ad type.
        await AppRun.Until(() => carousel.ItemsSource is List<AdDto> ads && ads.Count > 0 && !ReferenceEquals(ads, shown), 8000);
        var adTypes = ((List<AdDto>)carousel.ItemsSource).Select(a => a.AdType).Distinct();
        Assert.Contains(Assert.Single(adTypes), new[] { "Home", "Shop", "Product" });
    }

    [Fact]
    public async Task Lowering_an_item_to_zero_removes_it_from_the_cart_and_the_server_cart()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();
        var vm = (InventoryViewModel)shell.CurrentPage.BindingContext;
        await AppRun.Until(() => vm.Items.Count == 14);
        var azithromycin = vm.Items.Single(i => i.CartKey == "AZI500_V01");

        // From 2, three taps give 1, 0, then stay at 0, and the line leaves both carts.
        for (var tap = 0; tap < 3; tap++)
            await vm.DecreaseQtyCommand.ExecuteAsync(azithromycin);

        Assert.Equal(0, azithromycin.CartQty);
        Assert.Empty(((CartStateService)run.Host.Services.GetService(typeof(CartStateService))!).Items);
        Assert.Empty((await run.ServerGetAsync("/api/cart")).EnumerateArray());
    }
}
