using System.Text.Json.Serialization;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown
{
    [JsonSerializable(typeof(InMemoryCoreInformationProvider))]
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
    {
    }
}
