using System.Collections;
using System.ComponentModel;

namespace TopDown.Viewer.Shared.Behaviors
{
    /// <summary>
    /// Interface for defining custom sorting in WPF display.
    /// </summary>
    public interface ICustomSorter : IComparer
    {
        /// <summary>
        /// Gets or sets the sort direction.
        /// </summary>
        System.ComponentModel.ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Gets or sets the member path to compare.
        /// </summary>
        string SortMemberPath { get; set; }
    }
}
