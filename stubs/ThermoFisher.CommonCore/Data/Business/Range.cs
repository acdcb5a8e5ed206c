// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>A closed range [Low, High] (mass or time). Two ranges are equal when both ends are.</summary>
    public class Range : IRangeAccess
    {
        public Range()
        {
        }

        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }

        public double Low { get; set; }

        public double High { get; set; }

        /// <summary>True when value lies inside the range, ends included.</summary>
        public bool Includes(double value)
        {
            return value >= Low && value <= High;
        }

        public static bool operator ==(Range a, Range b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Low == b.Low && a.High == b.High;
        }

        public static bool operator !=(Range a, Range b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Range r && this == r;
        }

        public override int GetHashCode()
        {
            return Low.GetHashCode() * 31 + High.GetHashCode();
        }

        public override string ToString()
        {
            return Low + "-" + High;
        }
    }
}
