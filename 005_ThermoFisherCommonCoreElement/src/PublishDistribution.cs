using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Walks every combination of the element tables whose probability stays above the low
    /// limit, the most abundant entries first, and hands the last element of each path to the
    /// publish callback.
    /// </summary>
    internal class PublishDistribution
    {
        private readonly Func<ElementList, double, double, double, bool> _publish;
        private readonly double _lowLimit;

        public PublishDistribution(Func<ElementList, double, double, double, bool> publish, double lowLimit)
        {
            _publish = publish;
            _lowLimit = lowLimit;
        }

        public void CreateResults(ElementList list)
        {
            Recurse(list, 1.0, 0.0);
        }

        private bool Recurse(ElementList current, double probabilitySpace, double massToDate)
        {
            double limit = _lowLimit / probabilitySpace;
            if (current.Next == null)
            {
                return _publish(current, probabilitySpace, massToDate, limit);
            }
            double[] abundances = current._abundances;
            double[] masses = current._masses;
            bool nothing = true;
            for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
            {
                if (abundances[i] <= limit)
                {
                    break;
                }
                if (!Recurse(current.Next, probabilitySpace * abundances[i], massToDate + masses[i]))
                {
                    nothing = false;
                }
            }
            return nothing;
        }
    }
}
