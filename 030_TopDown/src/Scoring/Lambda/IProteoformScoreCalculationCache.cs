using System.Collections.Generic;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// A proteoform that keeps its unit areas per fragmentation method id, so scoring works them
    /// out once.
    /// </summary>
    public interface IProteoformScoreCalculationCache
    {
        IDictionary<string, IUnitArea> UnitAreasByFragmentationMethod { get; set; }
    }
}
