using System.Text.Json.Serialization;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Proteomics;

namespace TopDown
{
    [JsonSerializable(typeof(InMemoryCoreInformationProvider))]
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
    {
    }
}
