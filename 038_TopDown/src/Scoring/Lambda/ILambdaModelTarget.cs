using TopDown.MassSpectrometry;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// What the Lambda model reads of one target: its mass types, fragmentation method, observed
    /// fragment count and the ion types searched per terminus.
    /// </summary>
    public interface ILambdaModelTarget
    {
        MassType PrecursorMassType { get; }

        MassType FragmentMassType { get; }

        string FragmentationMethodId { get; }

        int ObservedFragmentCount { get; }

        IIonType[] NTerminalIonTypes { get; }

        IIonType[] CTerminalIonTypes { get; }
    }
}
