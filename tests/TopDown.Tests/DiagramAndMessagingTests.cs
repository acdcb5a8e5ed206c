/*
 * Covers three separate pieces: rendering a modified proteoform as SVG, delivering messages by
 * message type, and kernel density estimation. The SVG test checks the markup text for the
 * residues and a colour. The messaging test registers one handler and sends two message types. The
 * KDE tests find the grid point with the highest density and check that it lies where most input
 * values sit.
 */
using TopDown.Diagrams;
using TopDown.KernelDensityEstimation;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Results;
using TopDown.Biochemistry;
using Xunit;

namespace TopDown.Tests;

public class DiagramAndMessagingTests
{
    [Fact]
    public void ProteoformSvg_DrawsResiduesAndBoxesModificationsInTheirTypeColor()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var proteoform = new ChemicalProteoform("PEPSIDEK");
        proteoform.AddModification(3, new ModificationIdentifier("PSI-MOD", 46));

        string svg = new ProteoformSvgGenerator().GetSvg(proteoform, 4, new List<IMatchedTheoreticalFragment>(), provider);

        Assert.StartsWith("<svg", svg);
        Assert.EndsWith("</svg>", svg);
        Assert.Contains("#0000ff", svg);
        // Each residue letter must appear as element text, meaning between a '>' and a '<'.
        Assert.All("PEPSIDEK", r => Assert.Contains($">{r}<", svg));
    }

    [Fact]
    public void Messenger_DeliversToRecipientsOfTheMessageType()
    {
        var messenger = new Messenger();
        var received = new List<string>();
        // Before any registration, no recipient is reported for the type.
        Assert.False(messenger.HasRecipientsForMessage<StatusMessage>());

        messenger.Register<StatusMessage>(this, m => received.Add(m.Message));
        messenger.Send(new StatusMessage("loading"));
        // This message has a different type, so the StatusMessage handler must not see it and
        // received keeps a single entry.
        messenger.Send(new TotalSearchSpaceIncreasedMessage(5));

        Assert.True(messenger.HasRecipientsForMessage<StatusMessage>());
        Assert.Equal(new[] { "loading" }, received);
    }

    [Fact]
    public void Kde_PeaksWhereTheDataCluster()
    {
        var kde = KdeCreator.CreateKde(new[] { 10.0, 10.0, 10.1, 12.0 }, bandwidth: 0.3);

        // XValues and YValues are parallel arrays, so the index of the largest density also gives
        // its x.
        int top = Array.IndexOf(kde.YValues, kde.YValues.Max());
        // Three of the four points lie at 10.0 to 10.1, so with bandwidth 0.3 the peak falls near
        // 10 and not at the lone 12.0.
        Assert.InRange(kde.XValues[top], 9.8, 10.3);
        Assert.Equal(kde.XValues.Length, kde.YValues.Length);
    }

    [Fact]
    public void Kde_OfNegativeValuesPeaksWhereTheDataCluster()
    {
        var kde = KdeCreator.CreateKde(new[] { -10.0, -10.0, -9.9, -8.0 }, bandwidth: 0.3);

        int top = Array.IndexOf(kde.YValues, kde.YValues.Max());
        Assert.InRange(kde.XValues[top], -10.2, -9.7);
    }

    [Fact]
    public void Kde_DefaultBandwidthSeparatesTwoClusters()
    {
        var data = Enumerable.Repeat(10.0, 50).Concat(Enumerable.Repeat(12.0, 50)).ToArray();

        var kde = KdeCreator.CreateKde(data);

        // Reads the density at the grid point nearest to x, since x itself need not be on the
        // grid.
        double At(double x) => kde.YValues[Array.IndexOf(kde.XValues, kde.XValues.OrderBy(v => Math.Abs(v - x)).First())];
        // With 50 values each at 10 and at 12, the default bandwidth must be narrow enough that
        // the midpoint 11 falls below half the height at 10.
        Assert.True(At(11.0) < 0.5 * At(10.0));
    }
}
