/*
 * Checkable nodes for the project, category and data-file levels of a picker. Each turns on child
 * sync so checking a node checks its whole subtree. Data-file nodes report their own Id when
 * checked.
 */
using GalaSoft.MvvmLight;

namespace TopDown.Viewer.Shared.Tools
{
    public class PickerProjectViewModel : CheckableItemViewModel
    {
        public PickerProjectViewModel(ITreeViewItemViewModel parent, string name) : base(parent, name)
        {
            AutomaticallySyncChildren = true;
        }
    }

    public class PickerCategoryViewModel : CheckableItemViewModel
    {
        public PickerCategoryViewModel(ITreeViewItemViewModel parent, string name) : base(parent, name)
        {
            AutomaticallySyncChildren = true;
        }
    }

    public class PickerDataFileViewModel : CheckableItemViewModel
    {
        public PickerDataFileViewModel(ITreeViewItemViewModel parent, string name, int id) : base(parent, name)
        {
            Id = id;
            AutomaticallySyncChildren = true;
        }

        protected override void AccumulateDataFileIds(System.Collections.Generic.ICollection<int> dataFileIds)
        {
            // Only a true state adds the Id; children are not visited.
            if(IsChecked == true)
                dataFileIds.Add(Id);
        }
    }
}
