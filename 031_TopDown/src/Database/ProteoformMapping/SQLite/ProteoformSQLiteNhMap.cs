/*
 * Gives the shared proteoform mapping a Sequence column in SQLite, with the default column type
 * and an index on it.
 */
using TopDown.Database.ProteoformMapping.Shared;

namespace TopDown.Database.ProteoformMapping.SQLite
{
    public sealed class ProteoformSQLiteNhMap : ChemicalProteoformNhMap
    {
        public ProteoformSQLiteNhMap()
        {
            Map(x => x.Sequence)
                .Index("IDX_proteoform_sequence");
        }
    }
}
