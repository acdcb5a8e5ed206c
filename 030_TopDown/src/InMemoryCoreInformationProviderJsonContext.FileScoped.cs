using System.Text.Json;
using System.Text.Json.Serialization;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Proteomics;

namespace TopDown;

[JsonSerializable(typeof(InMemoryCoreInformationProvider))]
internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
{
}
