/*
 * Maps result sets to the ResultSet table by name and active flag; other maps reference rows here
 * through ResultSetId.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class ResultSetMap : ClassMap<ResultSetNh>
    {
        public ResultSetMap()
        {
            Table("ResultSet");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Name);
            Map(x => x.IsActive);
            Not.LazyLoad();
        }
    }
}
