using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Modification relationship map for nh
    /// </summary>
    internal sealed class ModificationRelationshipMap : ClassMap<ModificationRelationship>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModificationRelationshipMap"/> class.
        /// </summary>
        public ModificationRelationshipMap()
        {
            // Each side needs set id and modification id, so the key spans four columns; one row
            // per ordered pair of modifications.
            CompositeId().KeyReference(x => x.FirstModification, new[] { "FirstModificationSetId", "FirstModificationId" }).KeyReference(x => x.SecondModification, new[] {"SecondModificationSetId", "SecondModificationId"});
            Map(x => x.RelationshipType).CustomType<ModificationRelationshipType>();
            Not.LazyLoad();
        }
    }
}
