using System.Text.Json.Serialization;
using TopDown.Biochemistry;

namespace TopDown
{
    [JsonSerializable(typeof(InMemoryCoreInformationProvider))]
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
    {
    }
}
