using System.Text.Json.Serialization;

namespace TopDown
{
    [JsonSerializable(typeof(InMemoryCoreInformationProvider))]
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
    {
    }
}
