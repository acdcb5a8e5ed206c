/*
 * Ion counts at successive processing stages, for one scan in one group.
 */
namespace TopDown.Cadmium.Database;

public interface IScanIonCount
{
    int StoriGroupId { get; }

    int ScanNumber { get; }

    int Total { get; }

    int Preprocessed { get; }

    int Processed { get; }
    
    int ChargeAssigned { get; }
}
