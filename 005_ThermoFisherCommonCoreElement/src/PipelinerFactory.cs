/*
 * Each publisher made here is used in three steps: PublishBegin sizes the bins from the summed
 * lightest and heaviest entries of every element in the list, PublishIsotope adds peaks to them,
 * and PublishEnd hands them back to the binner. Only PublishBegin sets _bins, so it must run
 * first.
 */
using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Makes publishers that sum the published peaks straight into the bins of a pattern binner,
    /// so no peak list is stored. With electrons not 0 each mass is first made an m/z:
    /// (mass - electrons x electron mass) / |electrons|.
    /// </summary>
    internal static class PipelinerFactory
    {
        private const double ElectronMass = 0.0005484;

        public static IDistributionPublisher Create(IPatternBinner binner, int electrons)
        {
            return new BinningPublisher(binner, electrons);
        }

        private class BinningPublisher : IDistributionPublisher
        {
            private readonly IPatternBinner _binner;
            private readonly int _electrons;
            private PatternBinner _bins;
            /// <summary>
            /// A one-element buffer that is reused for every peak passed to BinData.
            /// </summary>
            private readonly SimulationResult[] _one = new SimulationResult[1];

            public BinningPublisher(IPatternBinner binner, int electrons)
            {
                _binner = binner;
                _electrons = electrons;
            }

            public bool CountRequired => false;

            public void PublishBegin(ElementList list, long count)
            {
                double low = 0;
                double high = 0;
                for (ElementList e = list; e != null; e = e.Next)
                {
                    var range = ElementList.FindMinMax(e._masses, e._tableElementsAllocated);
                    low += range.Item1;
                    high += range.Item2;
                }
                // Both bounds go through ToMz, so with electrons set the range is in m/z like the
                // binned peaks. For example, with electrons 2 a mass of 1000 gives (1000 -
                // 0.0010968) / 2 = 499.9994516.
                _bins = _binner.CreateBins(ToMz(low), ToMz(high));
            }

            public bool PublishIsotope(ElementList current, double probabilitySpace, double massToDate, double limit)
            {
                if (_electrons == 0)
                {
                    // With no charge the masses need no conversion, so the bins' own routine takes
                    // the element list, chosen by its scan type.
                    return _bins.ExponentialScan
                        ? _bins.AddIsotopesExponential(current, probabilitySpace, massToDate, limit)
                        : _bins.AddIsotopesLinear(current, probabilitySpace, massToDate, limit);
                }
                double[] abundances = current._abundances;
                double[] masses = current._masses;
                bool none = true;
                for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                {
                    // This is the same walk as PatternPointPublisher: it goes from the last entry
                    // down, stops at the first one not above limit, and returns true when nothing
                    // was binned.
                    if (abundances[i] <= limit)
                    {
                        break;
                    }
                    _one[0] = new SimulationResult { Mass = ToMz(massToDate + masses[i]), Abundance = probabilitySpace * abundances[i] };
                    _bins.BinData(_one, 1);
                    none = false;
                }
                return none;
            }

            public void PublishEnd()
            {
                _binner.EndBinning(_bins);
            }

            private double ToMz(double mass)
            {
                // With negative electrons the product is negative, so the electron masses are
                // added, and the result is still divided by a positive count.
                return _electrons == 0 ? mass : (mass - _electrons * ElectronMass) / Math.Abs(_electrons);
            }
        }
    }
}
