/*
 * Display state for one residue in the sequence view: its variable, fixed and ambiguous
 * modifications, each with a brush, plus a background brush. Read-only flags report whether the
 * residue is selected, modified, fixed-modified or ambiguously modified.
 */
namespace TopDown.FragmentMap.ViewModels
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using TopDown.MassSpectrometry;
    using TopDownProteomics;
    using TopDownProteomics.IO.PSM;
    using TopDownProteomics.Proteomics;
    using static TopDown.FragmentMap.ViewModels.SequenceDisplayMatchInfo;

    public interface ISequenceDisplayItemInfo
    {

        ICollection<IHasName> Modifications { get; set; }
        Brush ModificationBrush { get; set; }

        IHasName FixedModification { get; set; }
        Brush BackgroundBrush { get; set; }


        bool IsSelected { get; }
        bool IsModified { get; }
        bool HasFixedModification { get; }

        bool HasAmbiguousModification { get; }

        ICollection<IHasName> AmbiguousModifications { get; set; }
        Brush AmbiguousModificationBrush { get; set; }
    }
}
