using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using valtevik.Models;

namespace valtevik.Services
{
    [JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
    [JsonSerializable(typeof(DashboardDto))]
    [JsonSerializable(typeof(List<VendorFilterDto>))]
    [JsonSerializable(typeof(List<string>))]
    [JsonSerializable(typeof(LoginResponse))]
    [JsonSerializable(typeof(List<OrderItemDto>))]
    [JsonSerializable(typeof(PlaceOrderApiResult))]
    [JsonSerializable(typeof(List<NotificationDto>))]
    [JsonSerializable(typeof(Dictionary<string, string>))]
    [JsonSerializable(typeof(LoginRequest))]
    [JsonSerializable(typeof(PlaceOrderRequest))]
    [JsonSerializable(typeof(UpdateCartRequest))]
    [JsonSerializable(typeof(ToggleSavedRequest))]
    [JsonSerializable(typeof(List<ItemDto>))]
    [JsonSerializable(typeof(AdDto))]
    [JsonSerializable(typeof(List<AdDto>))]
    [JsonSerializable(typeof(List<OutstandingDto>))]
    [JsonSerializable(typeof(OrderSummaryDto))]
    [JsonSerializable(typeof(List<OrderSummaryDto>))]
    [JsonSerializable(typeof(VendorKpi))]
    internal partial class ApiJsonContext : JsonSerializerContext
    {
    }
}
