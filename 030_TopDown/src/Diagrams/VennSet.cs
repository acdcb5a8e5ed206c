using System.Collections.Generic;

namespace TopDown.Diagrams
{
    /// <summary>
    /// A set for plotting Venn Diagrams.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class VennSet<T> : IHasName
    {
        /// <summary>
        /// Count is captured once at construction, so later changes to the collection do not update
        /// it.
        /// </summary>
        public VennSet(string name, ICollection<T> objects)
        {
            Name = name;
            Objects = objects;
            Count = objects.Count;
        }

        public string Name { get; }

        public int Count { get; }

        public IEnumerable<T> Objects { get; }
    }
}
