/*
 * Nodes for a project-category picker: a plain parentless node that holds a ProjectCategory, and
 * checkable value nodes beneath it.
 */
using TopDown.InstrumentData;
using GalaSoft.MvvmLight;

namespace TopDown.Viewer.Shared.Tools
{
    public class PickerProjectCategoryNodeViewModel : TreeViewItemViewModel
    {
        public PickerProjectCategoryNodeViewModel(ProjectCategory category): base(null)
        {
            Category = category;
        }

        public ProjectCategory Category { get; private set; }
    }

    public class PickerProjectCategoryValueViewModel : CheckableItemViewModel
    {
        public PickerProjectCategoryValueViewModel(TreeViewItemViewModel parent, ProjectCategoryValue value):base(parent)
        {
            // With a null value, Value, Id and Name keep their inherited defaults.
            if (value != null)
            {
                Value = value;
                Id = value.Id;
                Name = value.Name;
            }
        }

        public ProjectCategoryValue Value { get; set; }
    }
}
