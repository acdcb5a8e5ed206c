/*
 * Holds one unit area per mass unit, Da and ppm; both are set at construction and read back by
 * unit.
 */
using System.Collections.Generic;
using Quadruple;

namespace TopDown.Scoring.Lambda
{
    public class UnitArea : IUnitArea
    {
        public UnitArea(Quad unitDaArea, Quad unitPpmArea)
        {
            UnitDaArea = unitDaArea;
            UnitPpmArea = unitPpmArea;
        }
        public UnitArea(Quad unitDaArea, Quad unitPpmArea, IList<Quad> unitDaNCumulativeFragmentAreas,
        IList<Quad> unitPpmNCumulativeFragmentAreas, IList<Quad> unitDaCCumulativeFragmentAreas,
        IList<Quad> unitPpmCCumulativeFragmentAreas, IList<Quad> nCumulativeOmegaSums,
        IList<Quad> cCumulativeOmegaSums)
        {
            UnitDaArea = unitDaArea;
            UnitPpmArea = unitPpmArea;
        }

        public Quad UnitDaArea { get; private set; }
        public Quad UnitPpmArea { get; private set; }
        /// <summary>
        /// Any unit other than Da, not just ppm, returns the ppm area.
        /// </summary>
        public Quad GetUnitArea(MassUnit massUnit) => massUnit == MassUnit.Da ? UnitDaArea : UnitPpmArea;
    }
}
