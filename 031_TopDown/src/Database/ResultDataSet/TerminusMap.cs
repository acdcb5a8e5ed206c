using FluentNHibernate.Mapping;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Terminus Map for NH
    /// </summary>
    public class TerminusMap : ClassMap<Reference<Terminus>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TerminusMap"/> class.
        /// </summary>
        public TerminusMap()
        {
            // The table name comes from the enum's type name, so renaming Terminus renames the
            // table. Ids are assigned.
            Table(typeof(Terminus).Name);
            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }
}
