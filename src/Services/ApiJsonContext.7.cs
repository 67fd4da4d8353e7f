using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace valtevik.Services;

internal partial class ApiJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    private JsonTypeInfo<VendorKpi> Create_VendorKpi(JsonSerializerOptions options)
    {
        // A converter in the options that can handle VendorKpi takes precedence over the
        // property-based metadata below. In that case none of the object setup runs and that
        // converter does all reading and writing.
        if (!TryGetTypeInfoForRuntimeCustomConverter<VendorKpi>(options, out JsonTypeInfo<VendorKpi> jsonTypeInfo))
        {
            // Deserialization creates an empty VendorKpi with its parameterless constructor, then
            // assigns each property through the setters below. No constructor parameters are
            // bound.
            JsonObjectInfoValues<VendorKpi> objectInfo = new()
            {
                ObjectCreator = static () => new global::valtevik.Services.VendorKpi(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => VendorKpiPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::valtevik.Services.VendorKpi).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                SerializeHandler = VendorKpiSerializeHandler
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // Null means the number handling set on the options applies to this type.
            jsonTypeInfo.NumberHandling = null;
        }
        // This is set on both paths so the type info reports this context as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static JsonPropertyInfo[] VendorKpiPropInit(JsonSerializerOptions options)
    {
        // The array size must match the number of properties filled in below. The order of the
        // entries is the order the properties are listed in the metadata.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[4];
        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::valtevik.Services.VendorKpi),
            Converter = null,
            Getter = static obj => ((global::valtevik.Services.VendorKpi)obj).VendorName,
            Setter = static (obj, value) => ((global::valtevik.Services.VendorKpi)obj).VendorName = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "VendorName",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::valtevik.Services.VendorKpi).GetProperty("VendorName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Type.EmptyTypes, modifiers: null),
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        // VendorName is declared non-nullable for both get and set. When the options enable
        // RespectNullableAnnotations, a null VendorName throws on write and a JSON null throws on
        // read. Otherwise these flags have no effect.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::valtevik.Services.VendorKpi),
            Converter = null,
            Getter = static obj => ((global::valtevik.Services.VendorKpi)obj).OrderCount,
            Setter = static (obj, value) => ((global::valtevik.Services.VendorKpi)obj).OrderCount = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "OrderCount",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::valtevik.Services.VendorKpi).GetProperty("OrderCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Type.EmptyTypes, modifiers: null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

        var info2 = new JsonPropertyInfoValues<decimal>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::valtevik.Services.VendorKpi),
            Converter = null,
            Getter = static obj => ((global::valtevik.Services.VendorKpi)obj).TotalAmount,
            Setter = static (obj, value) => ((global::valtevik.Services.VendorKpi)obj).TotalAmount = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TotalAmount",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::valtevik.Services.VendorKpi).GetProperty("TotalAmount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(decimal), types: global::System.Type.EmptyTypes, modifiers: null),
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

        var info3 = new JsonPropertyInfoValues<decimal>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::valtevik.Services.VendorKpi),
            Converter = null,
            Getter = static obj => ((global::valtevik.Services.VendorKpi)obj).Outstanding,
            Setter = static (obj, value) => ((global::valtevik.Services.VendorKpi)obj).Outstanding = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Outstanding",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::valtevik.Services.VendorKpi).GetProperty("Outstanding", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(decimal), types: global::System.Type.EmptyTypes, modifiers: null),
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

        return properties;
    }
    /// <summary>
    /// Writes the four properties directly, in the same order as VendorKpiPropInit. A property
    /// added, removed or renamed must be changed here, in VendorKpiPropInit and in the PropName_
    /// fields alike. A null VendorKpi becomes the JSON literal null.
    /// </summary>
    private void VendorKpiSerializeHandler(Utf8JsonWriter writer, global::valtevik.Services.VendorKpi? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // A null VendorName is written as a JSON null rather than an empty string.
        writer.WriteString(PropName_VendorName, ((global::valtevik.Services.VendorKpi)value).VendorName);
        writer.WriteNumber(PropName_OrderCount, ((global::valtevik.Services.VendorKpi)value).OrderCount);
        // The decimal is written as a JSON number with its full decimal digits, for example
        // 1250.50 stays 1250.50. It is not converted to a double.
        writer.WriteNumber(PropName_TotalAmount, ((global::valtevik.Services.VendorKpi)value).TotalAmount);
        writer.WriteNumber(PropName_Outstanding, ((global::valtevik.Services.VendorKpi)value).Outstanding);
        writer.WriteEndObject();
    }

    public JsonTypeInfo<int> Int32
    {
        // The value is fetched once through Options and then cached. A custom converter registered
        // in the options is therefore honoured here as well.
        get => _Int32 ??= (JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));
    }

    private JsonTypeInfo<int> Create_Int32(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out JsonTypeInfo<int> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<int>(options, JsonMetadataServices.Int32Converter);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    public JsonTypeInfo<string> String
    {
        get => _String ??= (JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
    }

    private JsonTypeInfo<string> Create_String(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out JsonTypeInfo<string> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<string>(options, JsonMetadataServices.StringConverter);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// The parameterless constructor passes null, so these default options are used.
    /// </summary>
    protected override JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;
    public ApiJsonContext() : base(null)
    {
    }
    /// <summary>
    /// The given options are tied to this context and resolve types through it.
    /// </summary>
    public ApiJsonContext(JsonSerializerOptions options) : base(options)
    {
    }
    private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
    {
        JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
        if (converter != null)
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
            return true;
        }
        // The out value is only meaningful when the method returns true.
        jsonTypeInfo = null!;
        return false;
    }

    private static JsonConverter? GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
    {
        // The first converter in the list whose CanConvert accepts the type wins. Registration
        // order therefore decides between converters that overlap.
        for (int i = 0; i < options.Converters.Count; i++)
        {
            JsonConverter? converter = options.Converters[i];
            if (converter != null && converter.CanConvert(type))
            {
                // CanConvert has just returned true, so it is not checked a second time.
                return ExpandConverter(type, converter, options, validateCanConvert: false);
            }
        }

        return null;
    }

    private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
    {
        if (validateCanConvert && !converter.CanConvert(type))
        {
            throw new InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
        }

        // A factory is not itself a converter for the type. It has to produce a concrete
        // converter, because CreateValueInfo needs one.
        if (converter is JsonConverterFactory factory)
        {
            converter = factory.CreateConverter(type, options)!;
            // A factory that returns null or another factory is rejected here, instead of failing
            // later during serialization.
            if (converter == null || converter is JsonConverterFactory)
            {
                throw new InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
            }
        }

        return converter;
    }
    /// <summary>
    /// Lookups go through Options so that type info already built for these options is reused. The
    /// result is null for any type not listed in the resolver below.
    /// </summary>
    public override JsonTypeInfo? GetTypeInfo(Type type)
    {
        Options.TryGetTypeInfo(type, out JsonTypeInfo? info);
        return info;
    }
    JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
    {
        // Matching is by exact type. A derived type, an interface such as IList<string>, or
        // another generic argument such as List<object> matches nothing here and falls through to
        // null. Any new type to be serialized must get its own branch and creator.
        if (type == typeof(bool))
        {
            return Create_Boolean(options);
        }
        if (type == typeof(decimal))
        {
            return Create_Decimal(options);
        }
        if (type == typeof(Dictionary<string, global::valtevik.Services.CartItemPayload>))
        {
            return Create_DictionaryStringCartItemPayload(options);
        }
        if (type == typeof(Dictionary<string, string>))
        {
            return Create_DictionaryStringString(options);
        }
        if (type == typeof(List<global::valtevik.Services.AdDto>))
        {
            return Create_ListAdDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.ItemDto>))
        {
            return Create_ListItemDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.NotificationDto>))
        {
            return Create_ListNotificationDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.OrderItemDto>))
        {
            return Create_ListOrderItemDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.OrderSummaryDto>))
        {
            return Create_ListOrderSummaryDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.OutstandingDto>))
        {
            return Create_ListOutstandingDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.VendorFilterDto>))
        {
            return Create_ListVendorFilterDto(options);
        }
        if (type == typeof(List<global::valtevik.Services.VendorKpi>))
        {
            return Create_ListVendorKpi(options);
        }
        if (type == typeof(List<string>))
        {
            return Create_ListString(options);
        }
        if (type == typeof(global::System.DateTime))
        {
            return Create_DateTime(options);
        }
        if (type == typeof(global::valtevik.Services.AdDto))
        {
            return Create_AdDto(options);
        }
        if (type == typeof(global::valtevik.Services.CartItemPayload))
        {
            return Create_CartItemPayload(options);
        }
        if (type == typeof(global::valtevik.Services.DashboardDto))
        {
            return Create_DashboardDto(options);
        }
        if (type == typeof(global::valtevik.Services.ItemDto))
        {
            return Create_ItemDto(options);
        }
        if (type == typeof(global::valtevik.Services.LoginRequest))
        {
            return Create_LoginRequest(options);
        }
        if (type == typeof(global::valtevik.Services.LoginResponse))
        {
            return Create_LoginResponse(options);
        }
        if (type == typeof(global::valtevik.Services.NotificationDto))
        {
            return Create_NotificationDto(options);
        }
        if (type == typeof(global::valtevik.Services.OrderItemDto))
        {
            return Create_OrderItemDto(options);
        }
        if (type == typeof(global::valtevik.Services.OrderSummaryDto))
        {
            return Create_OrderSummaryDto(options);
        }
        if (type == typeof(global::valtevik.Services.OutstandingDto))
        {
            return Create_OutstandingDto(options);
        }
        if (type == typeof(global::valtevik.Services.PlaceOrderApiResult))
        {
            return Create_PlaceOrderApiResult(options);
        }
        if (type == typeof(global::valtevik.Services.PlaceOrderRequest))
        {
            return Create_PlaceOrderRequest(options);
        }
        if (type == typeof(global::valtevik.Services.ToggleSavedRequest))
        {
            return Create_ToggleSavedRequest(options);
        }
        if (type == typeof(global::valtevik.Services.UpdateCartRequest))
        {
            return Create_UpdateCartRequest(options);
        }
        if (type == typeof(global::valtevik.Services.UserProfile))
        {
            return Create_UserProfile(options);
        }
        if (type == typeof(global::valtevik.Services.VendorFilterDto))
        {
            return Create_VendorFilterDto(options);
        }
        if (type == typeof(global::valtevik.Services.VendorKpi))
        {
            return Create_VendorKpi(options);
        }
        if (type == typeof(int))
        {
            return Create_Int32(options);
        }
        if (type == typeof(string))
        {
            return Create_String(options);
        }
        // Null tells the caller that this context has no metadata for the type.
        return null;
    }
}
