using FluentNHibernate.Mapping;
using TopDown.MassSpectrometry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Fragmentation Method Map for nh
    /// </summary>
    public class FragmentationMethodMap : ClassMap<FragmentationMethod>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentationMethodMap"/> class.
        /// </summary>
        public FragmentationMethodMap()
        {
            // The stored members are read-only properties, so NHibernate writes their backing fields.
            // Ids are assigned, so each method is saved with its id already set; the PSI
            // vocabulary term is stored alongside.
            Id(x => x.Id).Access.BackingField().GeneratedBy.Assigned();
            Map(x => x.Description).Access.BackingField();
            Map(x => x.PsiControlledVocabulary).Access.BackingField();
            Not.LazyLoad();
        }
    }
}
