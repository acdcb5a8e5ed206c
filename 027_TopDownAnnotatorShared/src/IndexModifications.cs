/*
 * Groups the point, custom and single nucleotide polymorphism edits into three lists, which stay
 * null until assigned.
 */
using TopDown.Annotator.Shared.ViewModels;

namespace TopDown.Annotator.Shared
{
    public class IndexModifications()
    {
        #region Public Properties
        public List<PointModificationRoleViewModel> PointModificationRoleViewModels { get; set; }
        public List<CustomModificationViewModel> CustomModifications { get; set; }
        public List<SingleNucleotidePolymorphism> SingleNucleotidePolymorphisms { get; set; }
        #endregion

    }
}
