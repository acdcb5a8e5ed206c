using TopDown.Annotator.Shared;
using TopDown.Annotator.Shared.ViewModels;
using Xunit;

namespace TopDown.Annotator.Shared.Tests;

public class AnnotatorUtilityTests
{
    [Fact]
    public async Task FastaFile_GivesOneIsoformViewModelPerEntry()
    {
        string path = Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}.fasta");
        File.WriteAllText(path, ">sp|P1|one\nMPEPTIDEK\n>sp|P2|two\nMSSGGK\n");
        try
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var viewModels = await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, null, true);

            Assert.Equal(new[] { "MPEPTIDEK", "MSSGGK" }, viewModels.Select(x => x.Sequence));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
