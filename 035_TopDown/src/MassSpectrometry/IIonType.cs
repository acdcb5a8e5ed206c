/*
 * Declares a fragment ion type with an id and short name, tied to a terminus and an ion pair. It
 * carries base and custom formulas to add or subtract, reports its mass for either mass type, and
 * supports equality comparison.
 */
using System;
using TopDownProteomics.Proteomics;

namespace TopDown.MassSpectrometry
{
    public interface IIonType : IDualMass, IEquatable<IIonType>
    {
        string Id { get; }

        string ShortName { get; }

        Terminus Terminus { get; }

        IonPair IonPair { get; }

        string BaseAdditionFormula { get; }

        string BaseSubtractFormula { get; }

        string CustomAdditionFormula { get; }

        string CustomSubtractFormula { get; }
    }
}
