/*
 * Maps FragmentationMethod eagerly, with an id set by the code, a description and a
 * PsiControlledVocabulary column.
 */
using FluentNHibernate.Mapping;
using TopDown.MassSpectrometry;

namespace TopDown.Database.ProteomicsDataSet
{
    public class FragmentationMethodMap: ClassMap<FragmentationMethod>
    {
        public FragmentationMethodMap()
        {
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Description);
            Map(x => x.PsiControlledVocabulary);
            Not.LazyLoad();
        }
    }
}
