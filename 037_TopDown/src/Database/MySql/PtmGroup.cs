/*
 * Pairs a PTM group name with a color string; both the object overrides and the IEqualityComparer
 * methods compare and hash by Name alone, so groups with equal names but different colors count as
 * equal.
 */
using System.Collections.Generic;

namespace TopDown.Database.MySql
{
    public class PtmGroup : IEqualityComparer<PtmGroup>
    {
        public PtmGroup(string name, string color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; private set; }
        public string Color { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as PtmGroup;
            if (other == null) return false;
            return Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// A null argument, or a null Name, throws NullReferenceException here.
        /// </summary>
        public bool Equals(PtmGroup x, PtmGroup y)
        {
            return x.Name.Equals(y.Name);
        }

        public int GetHashCode(PtmGroup obj)
        {
            return obj.Name.GetHashCode();
        }
    }
}
