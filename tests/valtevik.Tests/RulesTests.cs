/*
 * Tests the display rules of the item and order DTOs and three value converters by feeding each
 * one a few sample inputs and comparing the outputs as a tuple or sequence. One assertion covers
 * several cases at once.
 */
using System.Globalization;
using valtevik.Converters;
using valtevik.Services;

namespace valtevik.Tests;

public class RulesTests
{
    [Fact]
    public void Item_and_order_display_rules()
    {
        // Halving takes the number before the plus, and odd counts round up: "5+1" gives 3. An
        // empty scheme gives an empty string.
        Assert.Equal(("5", "3", ""), (new ItemDto { Scheme = "10+2" }.HalfScheme, new ItemDto { Scheme = "5+1" }.HalfScheme, new ItemDto { Scheme = "" }.HalfScheme));
        // Surrounding spaces and decimal zeros still count as zero, so the box stays hidden for "
        // 0.00 ".
        Assert.Equal((false, false, true), (new ItemDto { BoxSize = "0" }.IsBoxVisible, new ItemDto { BoxSize = " 0.00 " }.IsBoxVisible, new ItemDto { BoxSize = "100" }.IsBoxVisible));
        Assert.Equal("A12_P1", new ItemDto { ItemAlterCode = "A12", PartnerCode = "P1" }.CartKey);

        // The lowercase "p" still maps to In Process, so status matching ignores case. An empty
        // status falls through to Pending.
        Assert.Equal(new[] { "In Process", "Cancelled", "Invoice Generated", "Synced", "Pending" },
            new[] { "p", "F", "G", "S", "" }.Select(s => new OrderSummaryDto { UpdateStatus = s }.StatusLabel));
        // The null-forgiving operator lets null reach the property, which reports it as Unknown.
        Assert.Equal(new[] { "Customer", "Telecaller", "Salesman", "Web Portal", "Unknown" },
            new[] { "c", "T", "S", "W", null }.Select(s => new OrderSummaryDto { OrderFrom = s! }.OrderFromLabel));
    }

    [Fact]
    public void Converters_follow_their_rules()
    {
        var culture = CultureInfo.InvariantCulture;
        var initials = new InitialsConverter();
        // The double space yields no extra initial, lowercase words are capitalised, and null
        // gives an empty string.
        Assert.Equal(new[] { "AM", "B", "" }, new[] { "anita  medical stores", "Bharat", null }.Select(n => initials.Convert(n!, typeof(string), null!, culture)));

        var stock = new StockColorConverter();
        // 2.6 shows as "Stock: 3", so the label rounds the quantity.
        Assert.Equal(new[] { "Out of Stock", "Stock: 5", "Stock: 3" }, new object[] { 0m, 5m, 2.6m }.Select(q => stock.Convert(q, typeof(string), "label", culture)));
        // The colour changes between 5 and 6. Taking seven characters drops the alpha part of the
        // RGBA hex.
        Assert.Equal(new[] { "#EF4444", "#F59E0B", "#16A34A" }, new object[] { 0m, 5m, 6m }.Select(q => ((Color)stock.Convert(q, typeof(Color), null!, culture)).ToRgbaHex().Substring(0, 7)));

        var badge = new IntToBoolConverter();
        // Zero is false and any positive count tested is true.
        Assert.Equal(new object[] { false, true }, new object[] { 0, 3 }.Select(n => badge.Convert(n, typeof(bool), null!, culture)));
    }
}
