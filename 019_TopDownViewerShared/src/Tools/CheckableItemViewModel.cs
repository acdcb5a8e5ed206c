/*
 * A tree node with a tri-state check box whose changes can flow down to its children and up to the
 * parents registered through AddParent. Setting IsChecked stores the value, then, if child sync is
 * on, sets each child's IsChecked recursively, and, if parent sync is on, asks every registered
 * parent to recompute its state from its children. That recompute climbs further up through each
 * parent's own registered parents. GetCheckedChildren walks the subtree and collects every node
 * whose state is true.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using TopDown.ResultReport;

namespace TopDown.Viewer.Shared.Tools
{
    public class CheckableItemViewModel : TreeViewItemViewModel
    {
        public const string IsCheckedPropertyName = "IsChecked";

        public const string AutomaticallySyncParentPropertyName = "AutomaticallySyncParents";
        private bool _automaticallySyncParents;

        public const string AutomaticallySyncChildrenPropertyName = "AutomaticallySyncChildren";
        private bool _automaticallySyncChildren;

        public const string IsVisiblePropertyName = "IsVisible";
        /// <summary>
        /// Nodes start visible, while IsEnabled starts false and must be turned on explicitly.
        /// </summary>
        private bool _isVisible = true;

        public const string IsEnabledPropertyName = "IsEnabled";
        private bool _isEnabled;

        public CheckableItemViewModel() : this(null, null)
        {
        }
        public CheckableItemViewModel(ITreeViewItemViewModel parent) : this(parent, null)
        {
        }

        /// <summary>
        /// Starts unchecked; null is reached only from a mix of child states or an explicit set.
        /// </summary>
        private bool? _isChecked = false;
        /// <summary>
        /// Parents used for upward sync are kept here, not taken from the constructor's parent, so
        /// only nodes passed to AddParent get recomputed; the list is created lazily on the first
        /// AddParent.
        /// </summary>
        private List<ITreeViewItemViewModel> _parents;


        public CheckableItemViewModel(ITreeViewItemViewModel parent, string name) : base(parent)
        {
            Name = name;
        }

        // Tri-state whether the node is checked. Null=the checked state of all children are not uniform.
        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Returning on an equal value stops the recursion from spreading through nodes
                // already in the requested state.
                if (_isChecked == value)
                    return;
                // The state is stored and announced before children are touched, so a parent
                // recomputed during the child updates already sees this node's new value.
                SetIsCheckedWithoutSync(value);
                SyncChildrenChecked(value);
            }
        }

        private void SyncChildrenChecked(bool? isChecked)
        {
            // A null state carries nothing to push down, so nothing syncs in either direction, not
            // even upward.
            if (!isChecked.HasValue) return;

            // Every child must be a CheckableItemViewModel, or the cast throws; each child's
            // setter repeats this sync for its own subtree.
            if (AutomaticallySyncChildren && Children != null)
                foreach (var child in Children)
                    ((CheckableItemViewModel)child).IsChecked = isChecked.Value;

            if (AutomaticallySyncParents) CheckParents();
        }

        // Whether to set check state of parents based on state of children.
        public bool AutomaticallySyncParents
        {
            get
            {
                return _automaticallySyncParents;
            }
            set
            {
                if (_automaticallySyncParents == value)
                    return;

                _automaticallySyncParents = value;
                RaisePropertyChanged(AutomaticallySyncParentPropertyName);
            }
        }

        // Whether to set check state of children based on state of parents.
        public bool AutomaticallySyncChildren
        {
            get
            {
                return _automaticallySyncChildren;
            }
            set
            {
                if (_automaticallySyncChildren == value)
                    return;

                _automaticallySyncChildren = value;
                RaisePropertyChanged(AutomaticallySyncChildrenPropertyName);
            }
        }

        // Whether the node is currently visible in the tree filter.
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                RaisePropertyChanged(IsVisiblePropertyName);
            }
        }

        // Whether the node can be modified by the user.
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                RaisePropertyChanged(IsEnabledPropertyName);
            }
        }

        public void AddParent(ITreeViewItemViewModel parent)
        {
            if (_parents == null)
                _parents = new List<ITreeViewItemViewModel>();

            _parents.Add(parent);
        }

        public bool HasParents()
        {
            return _parents != null && _parents.Count > 0;
        }

        /// <summary>
        /// Parents are updated through UpdateCheckedStateBasedOnChildren, which never writes to
        /// children, so the upward pass cannot bounce back down.
        /// </summary>
        private void CheckParents()
        {
            if (!HasParents()) return;

            foreach (var parent in _parents)
            {
                ((CheckableItemViewModel)parent).UpdateCheckedStateBasedOnChildren();
            }
        }

        /// <summary>
        /// Reads only direct children: if all share one state the node takes it, for example true,
        /// true gives true; any mismatch, such as true, true, false, gives null. A node with no
        /// children keeps its state.
        /// </summary>
        public void UpdateCheckedStateBasedOnChildren()
        {
            if (Children == null || Children.Count == 0) return;

            bool? state = null;

            var first = true;

            foreach (var child in Children)
            {
                if (first)
                {
                    state = ((CheckableItemViewModel)child).IsChecked;
                    first = false;
                }
                else if (state != ((CheckableItemViewModel)child).IsChecked)
                {
                    // The first mismatch settles the result as null, so the rest of the children
                    // are not read.
                    SetIsCheckedWithoutSync(null);
                    CheckParents();
                    return;
                }
            }

            // An unchanged state ends the climb here, so ancestors are not recomputed needlessly.
            if (IsChecked == state) return;

            SetIsCheckedWithoutSync(state);
            CheckParents();
        }

        /// <summary>
        /// Writes and raises the notification without any child or parent sync; the recompute path
        /// depends on this to avoid loops.
        /// </summary>
        public void SetIsCheckedWithoutSync(bool? value)
        {
            _isChecked = value;
            RaisePropertyChanged(IsCheckedPropertyName);
        }

        public IEnumerable<CheckableItemViewModel> GetCheckedChildren()
        {
            // A set keeps a node reached through more than one path from being returned twice.
            var acc = new HashSet<CheckableItemViewModel>();

            AccumulateCheckedModifications(acc);

            return acc;
        }

        private void AccumulateCheckedModifications(ICollection<CheckableItemViewModel> acc)
        {
            // Only a true state counts; null (mixed) nodes are left out, but their children are
            // still searched.
            if (IsChecked == true)
                acc.Add(this);

            foreach (var child in Children)
            {
                // Non-checkable children are skipped together with their whole subtrees.
                if (child is CheckableItemViewModel)
                {
                    (child as CheckableItemViewModel).AccumulateCheckedModifications(acc);
                }
            }

        }
    }
}
