/*
 * Holds precomputed area values for likelihood scoring, keyed by fragmentation method. The cache
 * wraps a dictionary from each FragmentationMethod to a UnitArea. A UnitArea stores one per-unit
 * area for Da tolerances and one for ppm tolerances, plus lists for each terminus, and its getters
 * choose among these by mass unit and terminus. FragmentArea is a separate holder of a total area
 * and N/C list pairs. Every value is set once in a constructor and exposed through a private
 * setter, so the properties cannot be reassigned from outside after creation.
 */
namespace TopDown.Scoring.Lambda
{
    using Quadruple;
    using System.Collections.Generic;
    using TopDown.Interfaces;

    /// <summary>
    /// The caller builds the dictionary and the cache keeps that same reference without copying it,
    /// so any later change the owner makes to the dictionary shows up through the property.
    /// </summary>
    public class LambdaModelCalculationCache : IProteoformScoreCalculationCache
    {
        public LambdaModelCalculationCache(IDictionary<FragmentationMethod, UnitArea> unitAreasByIonType)
        {
            UnitAreasByFragmentationMethod = unitAreasByIonType;
        }

        public IDictionary<FragmentationMethod, UnitArea> UnitAreasByFragmentationMethod
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Groups the area values for one fragmentation method. The Da and ppm areas are per single
    /// unit of tolerance, and GetArea multiplies them by the actual tolerance value.
    /// </summary>
    public class UnitArea
    {
        public UnitArea(
            Quad unitDaArea,
            Quad unitPpmArea,
            IList<Quad> unitDaNCumulativeFragmentAreas,
            IList<Quad> unitPpmNCumulativeFragmentAreas,
            IList<Quad> unitDaCCumulativeFragmentAreas,
            IList<Quad> unitPpmCCumulativeFragmentAreas,
            IList<Quad> nCumulativeOmegaSums,
            IList<Quad> cCumulativeOmegaSums)
        {
            UnitDaArea = unitDaArea;
            UnitPpmArea = unitPpmArea;
            UnitDaNCumulativeFragmentAreas = unitDaNCumulativeFragmentAreas;
            UnitPpmNCumulativeFragmentAreas = unitPpmNCumulativeFragmentAreas;
            UnitDaCCumulativeFragmentAreas = unitDaCCumulativeFragmentAreas;
            UnitPpmCCumulativeFragmentAreas = unitPpmCCumulativeFragmentAreas;
            NCumulativeOmegaSums = nCumulativeOmegaSums;
            CCumulativeOmegaSums = cCumulativeOmegaSums;
        }

        public Quad UnitDaArea
        {
            get;
            private set;
        }

        public Quad UnitPpmArea
        {
            get;
            private set;
        }

        public IList<Quad> UnitDaNCumulativeFragmentAreas
        {
            get;
            private set;
        }

        public IList<Quad> UnitPpmNCumulativeFragmentAreas
        {
            get;
            private set;
        }

        public IList<Quad> UnitDaCCumulativeFragmentAreas
        {
            get;
            private set;
        }

        public IList<Quad> UnitPpmCCumulativeFragmentAreas
        {
            get;
            private set;
        }

        public IList<Quad> NCumulativeOmegaSums
        {
            get;
            private set;
        }

        public IList<Quad> CCumulativeOmegaSums
        {
            get;
            private set;
        }

        /// <summary>
        /// Scales the stored per-unit area linearly by the tolerance value. For example, with
        /// UnitDaArea = 0.5 and a 10 Da tolerance, the result is 0.5 * 10 = 5. Any unit other than
        /// Da is handled as ppm.
        /// </summary>
        public Quad GetArea(Tolerance tolerance)
        {
            if (tolerance.Unit == MassUnit.Da)
            {
                return UnitDaArea * (Quad)tolerance.Value;
            }
            else
            {
                return UnitPpmArea * (Quad)tolerance.Value;
            }
        }

        /// <summary>
        /// Uses the same unit selection as GetArea but returns the per-unit area without scaling
        /// it.
        /// </summary>
        public Quad GetUnitArea(MassUnit massUnit)
        {
            if (massUnit == MassUnit.Da)
            {
                return UnitDaArea;
            }
            else
            {
                return UnitPpmArea;
            }
        }

        /// <summary>
        /// Picks one of the four stored lists, first by terminus and then by unit. Any terminus
        /// other than N returns a C list, and any unit other than Da returns a ppm list. The stored
        /// list itself is returned, so a caller's edits change this object's data.
        /// </summary>
        public IList<Quad> GetUnitFragmentAreas(MassUnit massUnit, Terminus terminus)
        {
            if (terminus == Terminus.N)
            {
                if (massUnit == MassUnit.Da)
                {
                    return UnitDaNCumulativeFragmentAreas;
                }
                else
                {
                    return UnitPpmNCumulativeFragmentAreas;
                }
            }
            else
            {
                if (massUnit == MassUnit.Da)
                {
                    return UnitDaCCumulativeFragmentAreas;
                }
                else
                {
                    return UnitPpmCCumulativeFragmentAreas;
                }
            }
        }
    }

    /// <summary>
    /// Has the same per-terminus list layout as UnitArea, but with a single total area and no split
    /// between Da and ppm.
    /// </summary>
    public class FragmentArea
    {
        public FragmentArea(
            Quad totalFragmentArea,
            IList<Quad> nCumulativeFragmentAreas,
            IList<Quad> cCumulativeFragmentAreas,
            IList<Quad> nCumulativeOmegaSums,
            IList<Quad> cCumulativeOmegaSums)
        {
            TotalFragmentArea = totalFragmentArea;
            NCumulativeFragmentAreas = nCumulativeFragmentAreas;
            CCumulativeFragmentAreas = cCumulativeFragmentAreas;
            NCumulativeOmegaSums = nCumulativeOmegaSums;
            CCumulativeOmegaSums = cCumulativeOmegaSums;
        }

        public Quad TotalFragmentArea
        {
            get;
            private set;
        }

        public IList<Quad> NCumulativeFragmentAreas
        {
            get;
            private set;
        }

        public IList<Quad> CCumulativeFragmentAreas
        {
            get;
            private set;
        }

        public IList<Quad> NCumulativeOmegaSums
        {
            get;
            private set;
        }

        public IList<Quad> CCumulativeOmegaSums
        {
            get;
            private set;
        }
    }
}
