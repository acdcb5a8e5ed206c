/*
 * Links a protein entry to its identifier in another database, tagged with that database's
 * abbreviation, and defines equality so that duplicate links for the same entry compare equal.
 */
using System.Diagnostics;

namespace TopDown.Proteomics
{
    [DebuggerDisplay("{Abbreviation} {Identifier}")]
    public class ProteinDatabaseCrossReference : IProteinDatabaseCrossReference
    {
        public ProteinDatabaseCrossReference(IProteinEntry entry, string abbreviation, string identifier)
        {
            Abbreviation = abbreviation;
            Identifier = identifier;
            ProteinEntry = entry;
        }

        public IProteinEntry ProteinEntry { get; set; }

        public string Abbreviation { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// Two cross-references are equal when they point at the same entry object (reference
        /// comparison through the interface) and carry the same identifier; the abbreviation is
        /// ignored, so "A:P1" and "B:P1" on one entry count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ProteinDatabaseCrossReference)
            {
                var objXref = obj as ProteinDatabaseCrossReference;

                if (objXref == null)
                {
                    return false;
                }

                return ProteinEntry == objXref.ProteinEntry && Identifier == objXref.Identifier;
            }

            return false;
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal cross-references give equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return ProteinEntry.GetHashCode() ^ Identifier.GetHashCode();
        }
    }
}
