/*
 * Counts events per ThresholdEvent value in a fixed array using atomic additions, so many threads
 * can record into one instance. In diagnostic mode it also keeps each rejected ion in a concurrent
 * bag. Display text for an event is read by reflection from the ThresholdAttribute on its enum
 * field.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace TopDown.Cadmium
{
    public class ThresholdAggregator
    {

        /// <summary>
        /// Events at or above this enum value count as charge assignment, so enum order matters.
        /// </summary>
        private readonly ThresholdEvent _firstChargeAssigningThresholdEvent = ThresholdEvent.FailedMinimumCharge;
        private int[] _agg;
        public ConcurrentBag<RejectedIon> RejectedIons { get; init; }

        public bool DiagnosticMode { get; }


        public ThresholdAggregator(bool diagnosticMode = true)
        {
            // One slot per enum value; any event whose integer value lies outside 0 to 99 throws
            // on Increment.
            _agg = new int[100];
            DiagnosticMode = diagnosticMode;
            RejectedIons = new ConcurrentBag<RejectedIon>();
        }

        public void Increment(ThresholdEvent ionCreated, int amount = 1)
        {
            // Interlocked keeps concurrent increments of the same slot from being lost.
            Interlocked.Add(ref _agg[(int)ionCreated], amount);
            return;
        }

        public void Increment(ThresholdEvent ionCreated, ISingleIon rejectedIon, int amount = 1)
        {
            Increment(ionCreated, amount);
            if (DiagnosticMode)
            {
                RejectedIons.Add(new RejectedIon(rejectedIon, ionCreated));
            }
        }

        /// <summary>
        /// Unlike the ISingleIon overload, this stores the given object and overwrites its
        /// RejectionEvent, and it does neither outside diagnostic mode.
        /// </summary>
        public void Increment(ThresholdEvent ionCreated, RejectedIon rejectedIon, int amount = 1)
        {
            Increment(ionCreated, amount);
            if (DiagnosticMode)
            {
                rejectedIon.RejectionEvent = ionCreated;
                RejectedIons.Add(rejectedIon);
            }
        }

        public int GetCount(ThresholdEvent ionCreated)
        {
            return _agg[(int)ionCreated];
        }

        public bool GetIsChargeAssignment(ThresholdEvent ionCreated)
        {
            return ionCreated >= _firstChargeAssigningThresholdEvent;
        }

        public string GetName(ThresholdEvent thresholdEvent)
        {
            // The fallbacks apply only to an attribute whose Name is null; an enum field without
            // the attribute makes GetAttributeValue throw.
            return GetAttributeValue(thresholdEvent, att => att.Name ?? Enum.GetName(thresholdEvent) ?? "Unknown");
        }

        public string GetDescription(ThresholdEvent thresholdEvent)
        {
            return GetAttributeValue(thresholdEvent, att => att.Description ?? Enum.GetName(thresholdEvent) ?? "Unknown");
        }

        public string GetParameter(ThresholdEvent thresholdEvent)
        {
            return GetAttributeValue(thresholdEvent, att => att.Parameter);
        }

        private T GetAttributeValue<T>(ThresholdEvent thresholdEvent, Func<ThresholdAttribute, T> func)
        {
            var name = Enum.GetName(thresholdEvent);
            // Enum.GetName returns null for a value with no named member, which also ends in the
            // exception below.
            var memInfo = name is null ? null : typeof(ThresholdEvent).GetField(name);
            if (memInfo is not null && memInfo.GetCustomAttribute(typeof(ThresholdAttribute)) is ThresholdAttribute thresholdAttribute)
            {
                return func(thresholdAttribute);
            }

            throw new Exception("Error accessing custom Threshold Attribute.");
        }

        public int GetTotalIonsFiltered()
        {
            var count = 0;
            // Sums slots 1 through 98 only, leaving the counts in slots 0 and 99 out of the total.
            for (int i = 1; i < _agg.Length - 1; ++i)
            {
                count += _agg[i];
            }

            return count;
        }

        public ThresholdAggregator Clone()
        {
            // The new bag holds the same RejectedIon objects, so only the collections and counts
            // are independent.
            ThresholdAggregator aggregator = new ThresholdAggregator(DiagnosticMode) { RejectedIons = CloneBag(this.RejectedIons) };
            Array.Copy(_agg, aggregator._agg, this._agg.Length);

            return aggregator;
        }

        private ConcurrentBag<T> CloneBag<T>(ConcurrentBag<T> bag)
        {
            var newBag = new ConcurrentBag<T>();
            foreach (var item in bag)
            {
                newBag.Add(item);
            }

            return newBag;
        }
    }
}
