/*
 * Defines the data shapes exchanged with the service and bound to the UI: a login result carrying
 * a token and user profile, catalog items that also carry cart and saved state, and order
 * summaries. Items are read and written with System.Text.Json under explicit camelCase names.
 * CartQty and IsSaved raise change notifications so bound views update when they change. Order
 * summaries turn single-letter status codes into labels and hex colours for display.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace valtevik.Services;

public class UserProfile
{
    public string Username { get; set; } = "";
    public string CustCode { get; set; } = "";
    public string CustName { get; set; } = "";
    public string PartnerCodes { get; set; } = "";
    public string SalesmanCode { get; set; } = "";
    public string SalesmanArea { get; set; } = "";
    public string Contact { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string Email { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string GstNumber { get; set; } = "";
    public string DrugLicenses { get; set; } = "";
}

public class LoginResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public string Token { get; set; } = "";
    public UserProfile Profile { get; set; } = new();
}

public class ItemDto : ObservableObject
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("packSize")] public string PackSize { get; set; } = "";
    [JsonPropertyName("boxSize")] public string BoxSize { get; set; } = "";
    /// <summary>
    /// Box size is hidden when blank or exactly "0" or "0.00" after trimming, so a value such as
    /// "0.0" would still show.
    /// </summary>
    public bool IsBoxVisible => !string.IsNullOrWhiteSpace(BoxSize) && BoxSize.Trim() != "0" && BoxSize.Trim() != "0.00";

    [JsonPropertyName("price")] public decimal Price { get; set; }
    [JsonPropertyName("ptr")] public decimal PTR { get; set; }
    [JsonPropertyName("pts")] public decimal PTS { get; set; }
    [JsonPropertyName("stock")] public decimal Stock { get; set; }
    
    [JsonPropertyName("manufacturer")] public string Manufacturer { get; set; } = "";
    [JsonPropertyName("partnerCode")] public string PartnerCode { get; set; } = "";
    [JsonPropertyName("vendorName")] public string VendorName { get; set; } = "";
    [JsonPropertyName("itemCode")] public string ItemCode { get; set; } = "";
    [JsonPropertyName("itemAlterCode")] public string ItemAlterCode { get; set; } = "";
    [JsonPropertyName("scheme")] public string Scheme { get; set; } = "";

    private int _cartQty;
    [JsonPropertyName("cartQty")]
    public int CartQty
    {
        get => _cartQty;
        // SetProperty returns true only when the value actually changed, and only then is IsInCart
        // raised, because IsInCart is derived from CartQty and has no notification of its own.
        set { if (SetProperty(ref _cartQty, value)) OnPropertyChanged(nameof(IsInCart)); }
    }

    private bool _isSaved;
    [JsonPropertyName("isSaved")]
    public bool IsSaved
    {
        get => _isSaved;
        set => SetProperty(ref _isSaved, value);
    }

    /// <summary>
    /// Only IsInCart is excluded from JSON here; the other read-only helpers such as IsBoxVisible,
    /// CartKey and HalfScheme are still written out on serialization and ignored when reading.
    /// </summary>
    [JsonIgnore]
    public bool IsInCart => CartQty > 0;

    [JsonPropertyName("otc")] public bool OTC { get; set; }
    public bool IsOtc => OTC;

    /// <summary>
    /// Pairs the alter code with the partner code, so the same item from two partners gets two
    /// keys, for example "A12_P1" and "A12_P2".
    /// </summary>
    public string CartKey => $"{ItemAlterCode}_{PartnerCode}";
    [JsonPropertyName("customerId")] public string CustomerId { get; set; } = "";
    [JsonPropertyName("creationdate")] public string CreationDate { get; set; } = "";

    /// <summary>
    /// Takes the number before the first '+', halves it and rounds up: "5+1" gives 5 / 2.0 = 2.5,
    /// rounded up to "3". An empty or non-numeric first part such as "+1" or "x+1" gives "".
    /// </summary>
    public string HalfScheme 
    { 
        get 
        {
            if (string.IsNullOrWhiteSpace(Scheme) || !Scheme.Contains("+")) return "";
            var parts = Scheme.Split('+');
            if (parts.Length > 0 && double.TryParse(parts[0].Trim(), out double val))
            {
                return Math.Ceiling(val / 2.0).ToString();
            }
            return "";
        } 
    }
}

public class OrderSummaryDto
{
    public DateTime OrderDate { get; set; }
    public string FormattedDate => OrderDate.ToString("dd-MMM-yyyy");
    public string FormattedTime => OrderDate.ToString("HH:mm:ss");
    
    public string PartnerCode { get; set; } = "";
    public string VendorName { get; set; } = "";
    public string CustomerId { get; set; } = "";
    public string CustomerName { get; set; } = "";
    public string OrderId { get; set; } = "";
    public int NoOfItems { get; set; }
    public decimal Amount { get; set; }
    public string OrderStatus { get; set; } = "";
    public string UpdateStatus { get; set; } = "";
    public string OrderFrom { get; set; } = "";
    
    // Helper for UI
    public string OrderFromLabel => OrderFrom?.ToUpper() switch
    {
        "C" or "P" => "Customer",
        "T" => "Telecaller",
        "S" => "Salesman",
        "W" => "Web Portal",
        _ => "Unknown"
    };

    /// <summary>
    /// ToUpper makes the codes case-insensitive, and a null UpdateStatus stays null and falls to
    /// the default "Pending"; the same code set is used in StatusColor and StatusTextColor, so all
    /// three must change together.
    /// </summary>
    public string StatusLabel => UpdateStatus?.ToUpper() switch
    {
        "P" => "In Process",
        "F" => "Cancelled",
        "G" => "Invoice Generated",
        "2" or "S" => "Synced",
        _ => "Pending"
    };

    public string StatusColor => UpdateStatus?.ToUpper() switch
    {
        "P" => "#DBEAFE", // Blue-ish
        "F" => "#FEE2E2", // Red-ish
        "G" => "#DCFCE7", // Green-ish
        "2" or "S" => "#F0FDF4", // Light green
        _ => "#F1F5F9"    // Gray-ish
    };

    public string StatusTextColor => UpdateStatus?.ToUpper() switch
    {
        "P" => "#2563EB",
        "F" => "#DC2626",
        "G" => "#16A34A",
        "2" or "S" => "#15803D",
        _ => "#475569"
    };
}
