using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace valtevik.Services
{
    [JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
    [JsonSerializable(typeof(System.Collections.Generic.Dictionary<string, string>))]
    [JsonSerializable(typeof(LoginResponse))]
    [JsonSerializable(typeof(List<NotificationDto>))]
    [JsonSerializable(typeof(List<AdDto>))]
    [JsonSerializable(typeof(AdDto))]
    [JsonSerializable(typeof(List<ItemDto>))]

    [JsonSerializable(typeof(DashboardDto))]
    [JsonSerializable(typeof(VendorKpi))]
    [JsonSerializable(typeof(List<OrderSummaryDto>))]
    [JsonSerializable(typeof(OrderSummaryDto))]
    [JsonSerializable(typeof(List<OutstandingDto>))]

    [JsonSerializable(typeof(List<VendorFilterDto>))]
    [JsonSerializable(typeof(List<string>))]

    [JsonSerializable(typeof(List<OrderItemDto>))]
    [JsonSerializable(typeof(PlaceOrderApiResult))]
    [JsonSerializable(typeof(PlaceOrderRequest))]
    [JsonSerializable(typeof(LoginRequest))]
    [JsonSerializable(typeof(UpdateCartRequest))]
    [JsonSerializable(typeof(ToggleSavedRequest))]
    internal partial class ApiJsonContext : JsonSerializerContext
    {
    }
}
