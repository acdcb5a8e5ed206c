/*
 * Copies a fragmentation method's string id, description and PSI controlled-vocabulary term into a
 * FragmentationMethod row.
 */
using SQLite;
using TopDown.MassSpectrometry;

namespace TopDown.Dto;

[Serializable, Table("FragmentationMethod")]
internal class FragmentationMethodDto : IFragmentationMethod {
    public static FragmentationMethodDto Wrap(IFragmentationMethod method) {
        return new FragmentationMethodDto {
            Id = method.Id,
            Description = method.Description,
            PsiControlledVocabulary = method.PsiControlledVocabulary
        };
    }

    public string Id { get; set; } = null!;

    public string Description { get; set; } = null!;

    public string PsiControlledVocabulary { get; set; } = null!;
}
