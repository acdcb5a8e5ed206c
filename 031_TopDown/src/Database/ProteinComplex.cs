using System.Collections.Generic;

namespace TopDown.Database
{
    /// <summary>
    /// A protein complex as a candidate warehouse keeps it: its name and the protein entries that
    /// are members of it.
    /// </summary>
    public class ProteinComplex
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual IList<ProteinComplexMembership> Memberships { get; set; } = new List<ProteinComplexMembership>();
    }
}
