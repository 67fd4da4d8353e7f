/*
 * Signs in as bharat, adds items from two vendors and checks that the cart groups them by vendor.
 * It then places the order through OrderStatusPopup and checks that the app's cart, the server
 * cart and the server's orders for today all agree. A second checkout on the now empty cart is
 * expected to be refused in the same popup.
 */
using valtevik.Services;
using valtevik.ViewModels;
using valtevik.Views;
using valtevik.Views.Popups;

namespace valtevik.Tests;

public class CartTests
{
    [Fact]
    public async Task Cart_groups_by_vendor_and_place_order_gives_one_order_per_vendor_then_refuses_an_empty_cart()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync("bharat", "bharat@123");
        var products = (InventoryViewModel)shell.CurrentPage.BindingContext;
        await AppRun.Until(() => products.Items.Count == 14);
        var amlodipine = products.Items.Single(i => i.CartKey == "AML5_V03");
        var metformin = products.Items.Single(i => i.CartKey == "MET500_V02");
        // Two taps on amlodipine and one on metformin: its vendor group holds one line worth 2 ×
        // PTR, and the cart total is 2 × PTR(amlodipine) + PTR(metformin).
        await products.IncreaseQtyCommand.ExecuteAsync(amlodipine);
        await products.IncreaseQtyCommand.ExecuteAsync(amlodipine);
        await products.IncreaseQtyCommand.ExecuteAsync(metformin);

        var page = await run.GoToAsync<CartView>("//cart");
        var cart = (CartViewModel)page.BindingContext;
        Assert.Equal(2, cart.GroupedItems.Count);
        var v03 = cart.GroupedItems.Single(g => g.VendorName == "Konkan Health Suppliers");
        Assert.Equal((1, amlodipine.PTR * 2), (v03.ItemCount, v03.TotalValue));
        Assert.Equal(amlodipine.PTR * 2 + metformin.PTR, cart.TotalAmount);

        // Checkout is started but not awaited, since it only completes once the popup is
        // dismissed; awaiting it here would block the test.
        var placing = cart.CheckoutCommand.ExecuteAsync(null);
        var popup = await run.PopupAsync<OrderStatusPopup>();
        // The probe returns null until exactly two SO- ids are shown, one order per vendor group.
        var orderIds = await AppRun.WaitFor(() => AppRun.Views<Label>(popup).Where(l => l.Text?.StartsWith("SO-") == true).Select(l => l.Text).ToList() is { Count: 2 } ids ? ids : null);
        Assert.True(AppRun.Views<Label>(popup).Single(l => l.Text == "Order Successful!").Parent is VisualElement { IsVisible: true });
        Assert.Empty(((CartStateService)run.Host.Services.GetService(typeof(CartStateService))!).Items);
        Assert.Empty(cart.GroupedItems);
        Assert.Empty((await run.ServerGetAsync("/api/cart", "bharat", "bharat@123")).EnumerateArray());
        var orders = await run.ServerGetAsync($"/api/orders?from_date={DateTime.Today:yyyy-MM-dd}&to_date={DateTime.Today:yyyy-MM-dd}", "bharat", "bharat@123");
        // Orders are compared with Order() on both sides, so the check does not depend on display
        // order.
        Assert.Equal(orderIds.Order(), orders.EnumerateArray().Select(o => o.GetProperty("OrderId").GetString()).Order());

        AppRun.Views<Button>(popup).First(b => b.Text == "Done").SendClicked();
        await placing;
        Assert.Empty(run.Host.Window.Navigation.ModalStack);

        // With nothing in the cart the popup still opens, now showing the empty-cart message and a
        // Dismiss button.
        placing = cart.CheckoutCommand.ExecuteAsync(null);
        popup = await run.PopupAsync<OrderStatusPopup>();
        await AppRun.Until(() => AppRun.Views<Label>(popup).Any(l => l.Text == "Your cart is empty." && l.Parent is VisualElement { IsVisible: true }));
        AppRun.Views<Button>(popup).First(b => b.Text == "Dismiss").SendClicked();
        await placing;
    }
}
