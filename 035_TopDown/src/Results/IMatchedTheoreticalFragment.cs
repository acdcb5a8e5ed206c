/*
 * Declares a theoretical fragment, named by ion type, ion number and cleavage site and given a
 * theoretical mass, together with the observed fragments matched to it.
 */
using System.Collections.Generic;
using TopDown.MassSpectrometry;

namespace TopDown.Results
{
    public interface IMatchedTheoreticalFragment
    {
        IReadOnlyCollection<IMatchedObservedFragment> Matches { get; }

        int CleavageSiteIndex { get; }

        int IonNumber { get; }

        MassSpectrometry.IIonType IonType { get; }

        string Name { get; }

        double TheoreticalMass { get; }
    }

}
