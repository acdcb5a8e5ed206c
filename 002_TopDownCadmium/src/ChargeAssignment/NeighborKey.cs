using System;

namespace TopDown.Cadmium.ChargeAssignment
{
    /// <summary>
    /// A key for a neighbor
    /// </summary>
    public class NeighborKey
    {
        /// <summary>
        /// The full key of the neighbor, defined as a tuple
        /// </summary>
        public Tuple<int, int> Key { get; set; }

        /// <summary>
        /// the relative isotope of the neighbor
        /// </summary>
        public int RelIso { get; set; }

        /// <summary>
        /// The relative charge state of the neighbor
        /// </summary>
        public int RelZ { get; set; }
    }
}
