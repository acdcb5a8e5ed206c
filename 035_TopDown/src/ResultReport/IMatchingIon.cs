/*
 * Describes a matched fragment ion by type, observed and theoretical m/z, charge, ion number and
 * cleavage site; the alias makes IIonType refer to TopDown.MassSpectrometry, not TopDown.Results.
 */
using TopDown.Results;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.ResultReport
{
    public interface IMatchingIon
    {
        IIonType IonType { get; }

        string IonTypeId { get; }

        bool IsDeltaM { get; }

        double? AppliedPpmShift { get; }
        
        double ObservedMz { get; }
        
        double TheoreticalMz { get; }
        
        int Charge { get; }

        int IonNumber { get; }

        int CleavageSiteIndex { get; }
    }
}
