namespace valtevik.Services;

using System.Text.Json.Serialization;

// Source-generated JSON context — eliminates reflection at startup.
[JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(LoginResponse))]
[JsonSerializable(typeof(DashboardDto))]
[JsonSerializable(typeof(List<ItemDto>))]
[JsonSerializable(typeof(List<OrderSummaryDto>))]
[JsonSerializable(typeof(List<VendorFilterDto>))]
[JsonSerializable(typeof(List<string>))]
[JsonSerializable(typeof(AdDto))]
[JsonSerializable(typeof(List<AdDto>))]
[JsonSerializable(typeof(List<NotificationDto>))]
[JsonSerializable(typeof(List<OutstandingDto>))]
[JsonSerializable(typeof(VendorKpi))]
[JsonSerializable(typeof(List<OrderItemDto>))]
[JsonSerializable(typeof(OrderSummaryDto))]
[JsonSerializable(typeof(PlaceOrderApiResult))]
[JsonSerializable(typeof(Dictionary<string, string>))]
// Request body types
[JsonSerializable(typeof(LoginRequest))]
[JsonSerializable(typeof(PlaceOrderRequest))]
[JsonSerializable(typeof(UpdateCartRequest))]
[JsonSerializable(typeof(ToggleSavedRequest))]
internal partial class ApiJsonContext : JsonSerializerContext { }
