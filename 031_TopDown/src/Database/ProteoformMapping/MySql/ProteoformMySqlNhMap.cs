/*
 * Gives the shared proteoform mapping a MySQL Sequence column, latin1 varchar of up to 64000
 * characters, with an index on it.
 */
using TopDown.Database.ProteoformMapping.Shared;

namespace TopDown.Database.ProteoformMapping.MySql
{
    public sealed class ProteoformMySqlNhMap : ChemicalProteoformNhMap
    {
        public ProteoformMySqlNhMap()
        {
            Map(x => x.Sequence)
                .CustomSqlType("varchar(64000) CHARACTER SET latin1")
                .Index("proteoform_sequence_index");
        }
    }
}
