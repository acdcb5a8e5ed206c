/*
 * Builds a ProteoformResultInfo by hand with a modification hash, an N-terminal modification and
 * three fragment matches. It wraps the result in ProteoformInfoViewModel with a mock core
 * information provider and checks the decoded modifications, the sequence display, the ion counts
 * and the fragment groups. It then checks that the SVG generator produces SVG from the same view
 * model. The b and y ion types are looked up from the provider, so their ids match what the view
 * model resolves.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Diagrams;
using TopDown.MassSpectrometry;
using TopDown.Reporting;
using TopDown.ResultReport;
using TopDown.Tests;
using TopDown.Viewer.Shared.ViewModel;
using Xunit;

namespace TopDown.Viewer.Tests
{
    /// <summary>
    /// The hit explorer (Proteins, Proteoforms and Compare panes) shows each proteoform hit through
    /// ProteoformInfoViewModel: modifications decoded from the result's hash, the sequence view and
    /// the fragment map groups; its SVG export hands the same view model to ProteoformSvgGenerator.
    /// </summary>
    public class HitExplorerProteoformTests
    {
        /// <summary>
        /// The match gets both the ion type's id and the IonType object itself; its second m/z
        /// value is mz + 0.001.
        /// </summary>
        private static MatchingIon Ion(IIonType type, double mz, int charge, int number, int site)
            => new MatchingIon(type.Id, mz, mz + 0.001, charge, number, site, false, null) { IonType = type };

        [Fact]
        public void ProteoformResultGivesModificationsSequenceAndFragmentGroups()
        {
            var provider = new MockCoreInformationProvider();
            var b = provider.GetIonType(IonPair.BY, Terminus.N);
            var y = provider.GetIonType(IonPair.BY, Terminus.C);
            var result = new ProteoformResultInfo
            {
                Sequence = "SAKPEPTIDEK",
                StartIndex = 1,
                EndIndex = 11,
                HashCode = "PSI-MOD:64@2",
                NTerminalModificationId = 1458,
                MatchingFragmentIons = new List<IMatchingIon>
                {
                    Ion(b, 159.08, 1, 2, 1),
                    Ion(b, 80.04, 2, 2, 1),   // b2 again at charge 2: one fragment, two matches
                    Ion(y, 390.2, 1, 3, 7),
                },
            };

            var proteoform = new ProteoformInfoViewModel(result, provider);

            // The hash "PSI-MOD:64@2" decodes to modification 64 at index 2, and the N-terminal
            // modification is listed at index 0.
            Assert.Equal(new[] { (2, 64), (0, 1458) }, proteoform.Modifications.Select(m => (m.Index, m.ModificationId)));
            Assert.Equal(64, ((TopDown.Biochemistry.IModification)proteoform.SequenceDisplayInfo.Sequence[2].Modification).ModificationId);
            Assert.Equal(1458, proteoform.NTerminalModification.ModificationId);
            Assert.Equal((1, 11), (proteoform.StartIndex, proteoform.EndIndex));
            // Two N-terminal matches (b2 at charges 1 and 2) and one C-terminal match (y3).
            Assert.Equal((2, 1), (proteoform.NTerminalIonCount, proteoform.CTerminalIonCount));
            Assert.Equal(3, proteoform.ObservedIonMatches.Count);

            // Groups are keyed by site: 1 for both b2 matches and 7 for y3.
            var groups = proteoform.Matches.OrderBy(g => g.Index).ToList();
            Assert.Equal(new[] { 1, 7 }, groups.Select(g => g.Index));
            Assert.True(groups[0].ContainsNTerminalFragments && !groups[0].ContainsCTerminalFragments);
            Assert.True(groups[1].ContainsCTerminalFragments);
            var b2 = groups[0].MatchingFragments.First();
            Assert.Equal("B2", b2.Name);
            // Both charges of b2 fold into one fragment whose MatchesCount is 2.
            Assert.Equal(2, b2.MatchesCount);
            // The sequence view holds two matches, not the three raw ion matches.
            Assert.Equal(2, proteoform.SequenceDisplayInfo.Matches.Count);

            var svg = new ProteoformSvgGenerator().GetSvg(proteoform, 25,
                proteoform.SequenceDisplayInfo.Matches.Select(x => x.MatchingTheoreticalFragment), provider);
            Assert.Contains("<svg", svg);
        }
    }
}
