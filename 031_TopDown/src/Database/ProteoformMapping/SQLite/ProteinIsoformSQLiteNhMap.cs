/*
 * Adds a Sequence column to the shared isoform mapping, with the default SQLite column type and no
 * custom size.
 */
namespace TopDown.Database.ProteoformMapping.SQLite
{
    public class ProteinIsoformSQLiteNhMap : Shared.ProteinIsoformNhMap
    {
        #region Public Constructors

        public ProteinIsoformSQLiteNhMap()
        {
            Map(x => x.Sequence);
        }

        #endregion Public Constructors
    }
}
