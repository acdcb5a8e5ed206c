using FluentNHibernate.Mapping;

using TopDown.Biochemistry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Modifications type map for nh
    /// </summary>
    public sealed class ModificationTypeMap : ClassMap<ModificationType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModificationTypeMap"/> class.
        /// </summary>
        public ModificationTypeMap()
        {
            // Saving a Modification cascades to its type, so a new type gets inserted along with
            // it.
            Id(x => x.Id);
            Map(x => x.Name);
            Map(x => x.Color);
            Not.LazyLoad();
        }
    }
}
