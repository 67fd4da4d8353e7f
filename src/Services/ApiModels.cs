using System.Text.Json.Serialization;
namespace valtevik.Services;

// -------------------------------------------------------------------
// GLOBAL TYPES & MODELS
// -------------------------------------------------------------------
public class PlaceOrderRequest
{
    public Dictionary<string, CartItemPayload> CartItems { get; set; } = new();
}
public class CartItemPayload
{
    public int Qty { get; set; }
}
/// <summary>
/// OrderIds maps each vendor's name to the order placed with it.
/// </summary>
public class PlaceOrderApiResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = "";
    public Dictionary<string, string> OrderIds { get; set; } = new();
}
public class LoginRequest
{
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
}
public class UpdateCartRequest
{
    public int Qty { get; set; }
    public string CartKey { get; set; } = string.Empty;
}
public class ToggleSavedRequest
{
    public string CartKey { get; set; } = string.Empty;
}
public class VendorFilterDto
{
    public string Name { get; set; } = "All Vendors";
    public string Code { get; set; } = "";
    public override string ToString() => Name;
}
public class OrderItemDto
{
    public string ItemName { get; set; } = "";
    public string Company { get; set; } = "";
    public decimal Rate { get; set; }
    public int Qty { get; set; }
    public decimal MRP { get; set; }
    public decimal Amount { get; set; }
    public string UserRemarks { get; set; } = "";
    public bool IsSelected { get; set; }
}
public class VendorKpi
{
    public string VendorName { get; set; } = "";
    public int OrderCount { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal Outstanding { get; set; }
}
public class DashboardDto
{
    public List<VendorKpi> Vendors { get; set; } = new();
}
public class BillingSummaryDto
{
    public int OrderCount { get; set; }
    public decimal TotalAmount { get; set; }
    public List<VendorKpi> Vendors { get; set; } = new();
}
public class SalesOrderDetailDto : OrderSummaryDto
{
    public List<OrderItemDto> Items { get; set; } = new();
}
public class OutstandingDto
{
    public string VendorName { get; set; } = "";
    public string BillNo { get; set; } = "";
    public DateTime BillDate { get; set; }
    public DateTime DueDate { get; set; }
    public decimal BillAmount { get; set; }
    public decimal BalanceAmount { get; set; }
}
public class OutstandingTotalsDto
{
    public decimal TotalOutstanding { get; set; }
    public decimal OutstandingOverdue { get; set; }
    public decimal OutstandingDueSoon { get; set; }
}
public class NotificationDto
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public DateTime CreatedDate { get; set; }
}
public class HelpdeskTicketDto
{
    public string TicketNo { get; set; } = "";
    public string Subject { get; set; } = "";
    public string Category { get; set; } = "";
    public string Priority { get; set; } = "";
    public string Message { get; set; } = "";
    public string RefOrderId { get; set; } = "";
    public string Remarks { get; set; } = "";
    public string AdminRemarks { get; set; } = "";
    public string Status { get; set; } = "";
    public DateTime CreatedDate { get; set; }
    public DateTime UpdatedDate { get; set; }

    public string FormattedCreatedDate => CreatedDate.ToString("dd-MMM-yyyy HH:mm");
    public string FormattedUpdatedDate => UpdatedDate.ToString("dd-MMM-yyyy HH:mm");

    /// <summary>
    /// Text colour of the status badge; StatusBgColor gives its background for the same cases.
    /// </summary>
    public string StatusColor => Status?.ToUpper() switch
    {
        "OPEN" => "#2563EB",
        "IN PROGRESS" => "#D97706",
        "RESOLVED" => "#16A34A",
        _ => "#475569"
    };

    public string StatusBgColor => Status?.ToUpper() switch
    {
        "OPEN" => "#DBEAFE",
        "IN PROGRESS" => "#FEF3C7",
        "RESOLVED" => "#DCFCE7",
        _ => "#F1F5F9"
    };
}

// ------------------------------------------------
// Ads
// ------------------------------------------------
public class AdDto
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string AdType { get; set; } = string.Empty;
    public string ImageBase64 { get; set; } = string.Empty;
    public string LinkUrl { get; set; } = string.Empty;

    /// <summary>
    /// Excluded from JSON; the image travels only as ImageBase64.
    /// </summary>
    [JsonIgnore]
    public Microsoft.Maui.Controls.ImageSource? ImageSrc
    {
        get
        {
            // The source is created once and reused; it stays null until ProcessImage has set a
            // path and the file exists.
            if (_imageSrc is not null) return _imageSrc;
            if (!string.IsNullOrEmpty(_cachedFilePath) && System.IO.File.Exists(_cachedFilePath))
            {
                _imageSrc = Microsoft.Maui.Controls.ImageSource.FromFile(_cachedFilePath);
                return _imageSrc;
            }
            return null;
        }
    }
    private Microsoft.Maui.Controls.ImageSource? _imageSrc;
    private string? _cachedFilePath;

    public void ProcessImage()
    {
        // With no payload no cache path is set, so ImageSrc returns null even if an earlier run
        // cached a file.
        if (string.IsNullOrWhiteSpace(ImageBase64))
            return;

        var cleanTitle = new string(Title.Where(c => char.IsLetterOrDigit(c)).ToArray());
        // The name depends only on Id, AdType and the letters/digits of Title, so an ad whose
        // image changes but keeps these values reuses the old cached file.
        var fileName = $"ad_{Id}_{AdType}_{cleanTitle}.png";
        _cachedFilePath = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, fileName);

        if (System.IO.File.Exists(_cachedFilePath))
        {
            // A cached file already exists for this name, so the payload is dropped without being
            // decoded and ImageSrc reads the file instead.
            ImageBase64 = string.Empty;
            return;
        }

        try
        {
            var cleanBase64 = ImageBase64.Trim();
            if (cleanBase64.Contains(" ") || cleanBase64.Contains("\n") || cleanBase64.Contains("\r"))
            {
                cleanBase64 = cleanBase64.Replace(" ", "").Replace("\n", "").Replace("\r", "");
            }

            if (cleanBase64.Contains(","))
            {
                // Drops a data-URI prefix such as "data:image/png;base64," so only the payload
                // reaches the decoder.
                cleanBase64 = cleanBase64.Substring(cleanBase64.IndexOf(",") + 1);
            }

            // Throws FormatException on invalid base64; the outer catch logs it, nothing is
            // written, and ImageSrc stays null.
            byte[] bytes = Convert.FromBase64String(cleanBase64);

            // Clear from memory immediately to save RAM
            ImageBase64 = string.Empty;

#if ANDROID
            // =========================================================
            // 1️⃣ ANDROID OPTIMIZATION: DOWNSCALE & COMPRESS TO SAVE MEMORY
            // =========================================================
            try
            {
                var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
                // With InJustDecodeBounds set, this call only fills OutWidth/OutHeight and returns
                // no bitmap, so the real decode below must clear the flag first.
                Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);

                int reqHeight = AdType == "Interstitial" ? 1000 : 400; // Strict limit for popup 
                int inSampleSize = 1;

                // Images at or under the target height keep sample size 1 and decode at full size.
                if (options.OutHeight > reqHeight)
                {
                    // Sample size is the height ratio rounded to nearest, so a 2300px-high image
                    // against a 1000 limit gives 2, decoding about 1150px high; Android only
                    // honours powers of two, so a rounded 3 acts as 2.
                    inSampleSize = (int)Math.Round((float)options.OutHeight / (float)reqHeight);
                }

                options.InSampleSize = inSampleSize;
                options.InJustDecodeBounds = false;
                options.InPreferredConfig = Android.Graphics.Bitmap.Config.Rgb565; // Half the memory of ARGB_8888

                using var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
                if (bitmap != null)
                {
                    using var ms = new System.IO.MemoryStream();
                    // PNG is lossless, so the quality value 75 is ignored; the re-encode only
                    // shrinks the file through the reduced pixel size.
                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 75, ms);
                    bytes = ms.ToArray();
                }
            }
            catch
            {
                // Fallback to processing raw bytes if Android graphics API fails/is unavailable
            }
#endif
            // =========================================================

            System.IO.File.WriteAllBytes(_cachedFilePath, bytes);
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[IMAGE_NEW_DEBUG] ❌ Bitmap.Compose Crash: {ex.Message}");
        }
    }
}
