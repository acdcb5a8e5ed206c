using System;
using System.Collections.Generic;
using System.Threading;

namespace TopDown.Tools
{
    /// <summary>
    /// General helpers: m/z and mass conversion, searches over sorted arrays and thread-safe sums.
    /// </summary>
    public static partial class Utility
    {
        private const double ProtonMass = 1.007276466;

        /// <summary>
        /// Neutral mass from m/z: (mz - carrier) * charge. The default carrier is a proton.
        /// </summary>
        public static double ConvertMzToMass(double mz, int charge, double chargeCarrier = ProtonMass)
        {
            return (mz - chargeCarrier) * charge;
        }

        /// <summary>
        /// Negative mode removes protons, so the carrier is subtracted instead of added.
        /// </summary>
        public static double ConvertMzToMass(double mz, int charge, bool positiveCharge)
        {
            return ConvertMzToMass(mz, charge, positiveCharge ? ProtonMass : -ProtonMass);
        }

        public static double ConvertMassToMz(double mass, int charge, double chargeCarrier = ProtonMass)
        {
            return mass / charge + chargeCarrier;
        }

        public static double ConvertMassToMz(double mass, int charge, bool positiveCharge)
        {
            return ConvertMassToMz(mass, charge, positiveCharge ? ProtonMass : -ProtonMass);
        }

        public static MassDifference GetMassDifference(double theoreticalMass, double observedMass)
        {
            return ProteomicsUtility.GetMassDifference(theoreticalMass, observedMass);
        }

        /// <summary>
        /// Index of the value equal or closest to the target in an ascending array. A target below
        /// or above every value gives the first or last index; a tie goes to the lower index.
        /// </summary>
        public static int BinarySearchClosestOrEqualValue(this double[] sortedValues, double value)
        {
            if (sortedValues.Length == 0)
            {
                throw new ArgumentException("Cannot search an empty array.", nameof(sortedValues));
            }

            var index = Array.BinarySearch(sortedValues, value);
            if (index >= 0)
            {
                return index;
            }

            // The complement is the index of the first larger value.
            var upper = ~index;
            if (upper == 0)
            {
                return 0;
            }

            if (upper == sortedValues.Length)
            {
                return sortedValues.Length - 1;
            }

            return value - sortedValues[upper - 1] <= sortedValues[upper] - value ? upper - 1 : upper;
        }

        /// <summary>
        /// Adds to a shared double without a lock (compare-and-swap retry).
        /// </summary>
        public static double AtomicDoubleAdd(ref double location, double value)
        {
            double initial, computed;
            do
            {
                initial = location;
                computed = initial + value;
            }
            while (Interlocked.CompareExchange(ref location, computed, initial) != initial);

            return computed;
        }

        /// <summary>
        /// Parses text as a number (invariant culture), or gives the fallback when it does not parse.
        /// </summary>
        public static double GetSafe(string text, double fallbackValue)
        {
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : fallbackValue;
        }

        public static int GetProcessorCount()
        {
            return Environment.ProcessorCount;
        }
    }
}
