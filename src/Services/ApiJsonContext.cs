using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.Messaging;

namespace valtevik.Services;

/// <summary>
/// Context for strongly-typed JSON serialization/deserialization
/// </summary>
[JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(AdDto))]
[JsonSerializable(typeof(List<AdDto>))]
[JsonSerializable(typeof(DashboardDto))]
[JsonSerializable(typeof(LoginResponse))]
[JsonSerializable(typeof(List<ItemDto>))]
[JsonSerializable(typeof(OrderSummaryDto))]
[JsonSerializable(typeof(List<OrderSummaryDto>))]
[JsonSerializable(typeof(VendorKpi))]
[JsonSerializable(typeof(List<OutstandingDto>))]
[JsonSerializable(typeof(List<VendorFilterDto>))]
[JsonSerializable(typeof(List<string>))]
[JsonSerializable(typeof(List<OrderItemDto>))]
[JsonSerializable(typeof(PlaceOrderApiResult))]
[JsonSerializable(typeof(List<NotificationDto>))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(LoginRequest))]
[JsonSerializable(typeof(PlaceOrderRequest))]
[JsonSerializable(typeof(UpdateCartRequest))]
[JsonSerializable(typeof(ToggleSavedRequest))]
internal partial class ApiJsonContext : JsonSerializerContext
{
}
