// Stand-in for the instrument vendor's data SDK (PeakDetect): a cloneable list, written from its callers.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// A list whose Clone copies each item that can itself be cloned.
    /// </summary>
    [Serializable]
    public class ItemCollection<T> : List<T>, ICloneable
    {
        public ItemCollection()
        {
        }

        public ItemCollection(IEnumerable<T> items) : base(items)
        {
        }

        public object Clone()
        {
            ItemCollection<T> copy = new ItemCollection<T>();
            foreach (T item in this)
            {
                ICloneable cloneable = item as ICloneable;
                copy.Add(cloneable != null ? (T)cloneable.Clone() : item);
            }
            return copy;
        }
    }
}
