/*
 * Adds a MySQL column type for Sequence to the shared isoform mapping: latin1 varchar of up to
 * 63000 characters.
 */
namespace TopDown.Database.ProteoformMapping.MySql
{
    public class ProteinIsoformMySqlNhMap :Shared.ProteinIsoformNhMap
    {
        #region Public Constructors

        public ProteinIsoformMySqlNhMap()
        {
            Map(x => x.Sequence)
                .CustomSqlType("varchar(63000) CHARACTER SET latin1");
        }

        #endregion Public Constructors
    }
}
