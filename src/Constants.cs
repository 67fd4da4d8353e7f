namespace valtevik;

/// <summary>
/// The API server's address and the names and values of the headers every request carries.
/// The address comes from VALTEVIK_API_URL, else the local server.
/// </summary>
public static class Constants
{
    public static string BaseUrlPlainValue =>
        (Environment.GetEnvironmentVariable("VALTEVIK_API_URL") ?? "http://localhost:5080").TrimEnd('/');

    /// <summary>
    /// The header name and the value it carries are kept apart: ApiKeyHeaderValue is the name and
    /// ApiKeyValue is what goes in it.
    /// </summary>
    public const string ApiKeyHeaderValue = "X-Api-Key";
    public const string ApiKeyValue = "valtevik-customer-key";
    public const string SessionHeaderValue = "Cookie";
    public const string CustomSessionHeaderValue = "X-Session-Id";

    /// <summary>
    /// Each endpoint is rebuilt from BaseUrlPlainValue on every access, so all endpoints always
    /// share the current base address.
    /// </summary>
    public static string LoginEndpointValue => BaseUrlPlainValue + "/api/login";
    public static string LogoutEndpointValue => BaseUrlPlainValue + "/api/logout";
    public static string CustomerProfileEndpointValue => BaseUrlPlainValue + "/api/customer_profile";
    public static string PingEndpointValue => BaseUrlPlainValue + "/api/ping";
    public static string ItemsEndpointValue => BaseUrlPlainValue + "/api/items";
    public static string ManufacturersEndpointValue => BaseUrlPlainValue + "/api/manufacturers";
    public static string CartEndpointValue => BaseUrlPlainValue + "/api/cart";
    public static string UpdateCartEndpointValue => BaseUrlPlainValue + "/api/cart/update";
    public static string ToggleSavedEndpointValue => BaseUrlPlainValue + "/api/cart/toggle_saved";
    public static string PlaceOrderEndpointValue => BaseUrlPlainValue + "/api/place_order";
    public static string OrdersEndpointValue => BaseUrlPlainValue + "/api/orders";
    public static string OrderDetailEndpointValue => BaseUrlPlainValue + "/api/order_detail";
    public static string SalesOrderDetailEndpointValue => BaseUrlPlainValue + "/api/sales_order_detail";
    public static string VendorsEndpointValue => BaseUrlPlainValue + "/api/vendors";
    public static string VendorOutstandingTotalsEndpointValue => BaseUrlPlainValue + "/api/outstanding_totals";
    public static string OutstandingsEndpointValue => BaseUrlPlainValue + "/api/outstandings";
    public static string BillingSummaryEndpointValue => BaseUrlPlainValue + "/api/billing_summary";
    public static string AdsEndpointValue => BaseUrlPlainValue + "/api/ads";
    public static string TicketsEndpointValue => BaseUrlPlainValue + "/api/tickets";
    public static string NotificationsEndpointValue => BaseUrlPlainValue + "/api/notifications";
}
