using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace valtevik.Services;

internal partial class ApiJsonContext : JsonSerializerContext
{
}
