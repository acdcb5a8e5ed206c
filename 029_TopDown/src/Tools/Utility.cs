using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.InstrumentData;
using TopDown.Interfaces;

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
        public static double ConvertMzToMass(this double mz, int charge, double chargeCarrier = ProtonMass)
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

        public static double ConvertMassToMz(this double mass, int charge, double chargeCarrier = ProtonMass)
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

        /// <summary>
        /// Text read as T (invariant culture), or the fallback when it does not convert.
        /// </summary>
        public static T GetSafe<T>(this string text, T fallbackValue) where T : struct
        {
            try
            {
                return text == null ? fallbackValue : (T)Convert.ChangeType(text.Trim(), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return fallbackValue;
            }
        }

        /// <summary>
        /// Converts a value (such as log text or a nullable number) to T with the invariant
        /// culture; null, DBNull or a value that does not convert gives default(T).
        /// </summary>
        public static T GetSafe<T>(object value) where T : struct
        {
            if (value == null || value is DBNull)
                return default(T);
            try
            {
                return (T)Convert.ChangeType(value is string text ? text.Trim() : value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Converts a database value to T (enums from their number); null, DBNull or a value that does not
        /// convert gives the fallback.
        /// </summary>
        public static T GetSafe<T>(this object value, T fallbackValue)
        {
            if (value == null || value is DBNull)
                return fallbackValue;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                    return (T)Enum.ToObject(type, Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
                return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return fallbackValue;
            }
        }

        /// <summary>
        /// Converts a database value to T; null or DBNull gives null (a value that does not convert too).
        /// </summary>
        public static T? GetSafeNullable<T>(this object value) where T : struct
        {
            return value == null || value is DBNull ? (T?)null : value.GetSafe<T?>(null);
        }

        /// <summary>
        /// Whether the program runs under the Mono runtime
        /// </summary>
        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        public static int GetProcessorCount()
        {
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Text of a database value; null and DBNull give null.
        /// </summary>
        public static string GetSafeString(this object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Counts one more item done and reports the share done (0 to 1) when there is a progress
        /// sink and a known total.
        /// </summary>
        public static void IncrementAndReportProgress(IProgress<double> progress, int total, ref int index)
        {
            index++;
            if (progress != null && total > 0)
            {
                progress.Report((double)index / total);
            }
        }

        public static TOut[] ConvertAll<TIn, TOut>(TIn[] input, Func<TIn, TOut> converter)
        {
            return Array.ConvertAll(input, x => converter(x));
        }

        /// <summary>
        /// The values' bytes in machine order (little-endian here), as mzML and the report
        /// databases store arrays.
        /// </summary>
        public static byte[] ConvertToByteArray<T>(T[] values) where T : unmanaged
        {
            return System.Runtime.InteropServices.MemoryMarshal.AsBytes(values.AsSpan()).ToArray();
        }

        /// <summary>
        /// Reads back an array written by ConvertToByteArray; trailing bytes that do not fill a
        /// whole value are ignored.
        /// </summary>
        public static T[] ConvertFromByteArray<T>(byte[] bytes) where T : unmanaged
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<byte, T>(bytes.AsSpan()).ToArray();
        }

        /// <summary>
        /// The charge at which a neutral mass appears at the given m/z (not rounded): mass / (mz -
        /// proton), or with the proton's sign turned for negative ions.
        /// </summary>
        public static double FindCharge(double mass, double mz, bool positiveCharge)
        {
            return mass / (mz - (positiveCharge ? ProtonMass : -ProtonMass));
        }

        public static void SortByMass(this List<INeutralMassSummary> neutralMasses)
        {
            // Ascending by mass; equal masses may change places.
            neutralMasses.Sort((x, y) => x.Mass.CompareTo(y.Mass));
        }

        public static void Sort(this List<IResidue> aminoAcids, MassType massType)
        {
            aminoAcids.Sort((x, y) => x.GetMass(massType).CompareTo(y.GetMass(massType)));
        }
    }
}
