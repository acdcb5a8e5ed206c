namespace TopDown.Database.MySql
{
    /// <summary>
    /// The NHibernate dialect the MySQL candidate warehouses are configured with: NHibernate's
    /// MySQL 5 dialect with InnoDB tables.
    /// </summary>
    public class MySQL5InnoDBDialect : NHibernate.Dialect.MySQL5InnoDBDialect
    {
    }
}
