/*
 * Checks the DraggableBottomBar and the shell's tab bindings in a signed-in app: navigation, the
 * active-tab highlight and its colours, the Quick Access panel and the cart count. Each test
 * starts its own AppRun and signs in as the default user, whose server cart already holds one
 * line, so counts start at 1. Taps run the bar's own TapGestureRecognizer commands instead of
 * touches. Each page change is awaited with WaitFor, because Shell navigation finishes after the
 * command returns.
 */
using CommunityToolkit.Mvvm.Input;
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class BottomBarTests
{
    /// <summary>
    /// Finds the one tap recognizer in the bar's visual tree whose CommandParameter equals the
    /// route and runs its command as an async relay command, so the caller can await the navigation
    /// it starts. Single throws if the bar has no target, or more than one, for that route.
    /// </summary>
    private static Task Tap(DraggableBottomBar bar, string route)
    {
        var tap = AppRun.Views<View>(bar).SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().Single(t => Equals(t.CommandParameter, route));
        return ((IAsyncRelayCommand<string>)tap.Command).ExecuteAsync(route);
    }

    [Fact]
    public async Task The_bar_navigates_highlights_the_current_tab_expands_and_counts_the_cart()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();
        var products = (InventoryView)shell.CurrentPage;
        var bar = AppRun.Views<DraggableBottomBar>(products).Single();
        // Right after sign-in the Products page is current, so the inventory tab is the active
        // one.
        Assert.True(bar.IsInventoryActive);
        Assert.Equal(1, bar.CartItemCount);

        var vm = (InventoryViewModel)products.BindingContext;
        // Items must be loaded before the lookup below, which uses Single on vm.Items.
        await AppRun.Until(() => vm.Items.Count == 14);
        await vm.IncreaseQtyCommand.ExecuteAsync(vm.Items.Single(i => i.CartKey == "ORS21_V01"));
        Assert.Equal(2, bar.CartItemCount);

        // Two toggles must bring the panel back to hidden; the second check polls because
        // visibility may follow the property later.
        bar.ToggleExpansionCommand.Execute(null);
        var panel = AppRun.Views<VerticalStackLayout>(bar).Single(s => s.Children.OfType<Label>().Any(l => l.Text == "Quick Access"));
        Assert.True(bar.IsExpanded && panel.IsVisible);
        bar.ToggleExpansionCommand.Execute(null);
        await AppRun.Until(() => !bar.IsExpanded && !panel.IsVisible);

        await Tap(bar, "reports");
        var reports = await AppRun.WaitFor(() => shell.CurrentPage as ReportsView);
        var reportsBar = AppRun.Views<DraggableBottomBar>(reports).Single();
        // Tapping the route of the page already shown must not push a second ReportsView, so the
        // location and the one-page stack stay as they were.
        await Tap(reportsBar, "reports");
        Assert.Equal("//inventory/reports", shell.CurrentState.Location.ToString());
        Assert.Single(shell.Navigation.NavigationStack.OfType<ReportsView>());
        await Tap(reportsBar, "//inventory");
        await AppRun.WaitFor(() => shell.CurrentPage as InventoryView);

        // The handler records whether IsCartActive turned true while InventoryView was still
        // current, so the highlight must move before the navigation completes.
        var highlightedBeforeLeaving = false;
        bar.PropertyChanged += (_, e) => highlightedBeforeLeaving |= e.PropertyName == nameof(bar.IsCartActive) && bar.IsCartActive && shell.CurrentPage is InventoryView;
        await Tap(bar, "//cart");
        Assert.True(highlightedBeforeLeaving);
        var cart = await AppRun.WaitFor(() => shell.CurrentPage as CartView);
        Assert.Equal("//cart", shell.CurrentState.Location.ToString());
        var cartBar = AppRun.Views<DraggableBottomBar>(cart).Single();
        await AppRun.Until(() => cartBar.IsCartActive && !cartBar.IsInventoryActive);
        Assert.Equal(Color.FromArgb("#086338"), cartBar.CartColor);
        Assert.Equal(Color.FromArgb("#64748B"), cartBar.InventoryColor);

        // Quick Access targets can be plain route names such as NewItemsView as well as absolute
        // routes like //cart.
        await Tap(cartBar, "NewItemsView");
        await AppRun.WaitFor(() => shell.CurrentPage as NewItemsView);
    }

    [Fact]
    public async Task The_shell_fills_the_current_tab_icon_and_counts_the_cart_in_its_title()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();
        // The current tab shows the filled icon; after moving to the cart the two icons swap.
        Assert.Equal("ic_catalogue_filled.svg", shell.CatalogueIcon);

        await run.GoToAsync<CartView>("//cart");

        await AppRun.Until(() => shell.CartIcon == "ic_cart_filled.svg");
        Assert.Equal("ic_catalogue.svg", shell.CatalogueIcon);
        Assert.Equal("Cart (1)", shell.CartTabTitle);
    }
}
