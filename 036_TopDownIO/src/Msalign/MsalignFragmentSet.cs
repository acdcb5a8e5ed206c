/*
 * Holds one group of fragment masses with its fragmentation method, scan numbers and retention
 * time, as the single fragment set that MsalignTarget builds; only Level can be changed after
 * construction.
 */
using System.Collections.Generic;
using TopDown.Search;
using TopDown.SpectralProcessing;

namespace TopDown.IO.Msalign;

public class MsalignFragmentSet : IFragmentSetWithSource
{
    public MsalignFragmentSet(string fragmentationMethodId, int? level, ICollection<IInferredNeutralMass> fragments, ICollection<int>? scanNumbers, double? retentionTime)
    {
        FragmentationMethodId = fragmentationMethodId;
        Level = level;
        Fragments = fragments;
        ScanNumbers = scanNumbers;
        RetentionTime = retentionTime;
    }


    public string FragmentationMethodId { get; }
    public double? RetentionTime { get; }
    public ICollection<IInferredNeutralMass> Fragments { get; }
    public ICollection<int>? ScanNumbers { get; }
    public int? Level { get; set; }
}
