/*
 * Exposes a replaceable collection of PointModificationRoleViewModel items for binding.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class AminoAcidPtmsViewModel : ViewModelBase
    {
        #region ModificationsForSelection Property

        private ObservableCollection<PointModificationRoleViewModel> _modificationsForSelection;
        public const string ModificationsForSelectionPropertyName = "ModificationsForSelection";
        public ObservableCollection<PointModificationRoleViewModel> ModificationsForSelection
        {
            get { return _modificationsForSelection; }
            set
            {
                // An equal value does not stop this setter: reassigning the same collection raises
                // the notification twice, once here and once after the assignment, while a
                // different collection raises it once.
                if (_modificationsForSelection == value)
                { RaisePropertyChanged(ModificationsForSelectionPropertyName); }

                _modificationsForSelection = value;
                RaisePropertyChanged(ModificationsForSelectionPropertyName);
            }
        }

        #endregion


        public AminoAcidPtmsViewModel()
        {

        }
    }
}
