/*
 * Base view model for one node in an MVVM Light tree. It raises change notifications for state
 * flags, progress and errors, and binds relay commands to virtual handlers that subclasses
 * override. A node keeps its parent and takes the parent's SummaryProvider, and expanding a node
 * expands every ancestor. CanProcess, CanRemoveTargets and CanRemoveResults are false while the
 * node is working or queued; otherwise each is true when any child reports true, and all three are
 * re-raised when children, working or queued change. Recursive helpers search children by id,
 * collect data file ids and matching nodes, and gather category ids by walking upward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TopDown.InstrumentData;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Tools
{
    public abstract class TreeViewItemViewModel : ViewModelBase, ITreeViewItemViewModel
    {
        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isExpanded = false;
        
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected = false;
        /// <summary>
        /// Gates IsSelected; when false, a node cannot become selected.
        /// </summary>
        private bool _allowSelection = true;

        public const string IsWorkingPropertyName = "IsWorking";
        private bool _isWorking = false;

        public const string IsQueuedPropertyName = "IsQueued";
        private bool _isQueued = false;
        
        public const string AllowDropPropertyName = "AllowDrop";
        private bool _allowDrop;

        public const string AllowSelectionPropertyName = "AllowSelection";

        public const string ProgressCurrentPropertyName = "ProgressCurrent";
        private int _progressCurrent = 0;

        public const string ProgressTotalPropertyName = "ProgressTotal";
        private int _progressTotal = 0;

        public const string IsProgressVisiblePropertyName = "IsProgressVisible";
        private bool _isProgressVisible = false;

        public const string IsInEditModePropertyName = "IsInEditMode";
        private bool _isInEditMode = false;

        public const string IsConnectedPropertyName = "IsConnected";
        private bool _isConnected = false;

        public const string IsErrorPropertyName = "IsError";
        private bool _isError = false;

        public const string ErrorMessagePropertyName = "ErrorMessage";
        private string _errorMessage;

        /// <summary>
        /// A null parent marks a root, which keeps a null SummaryProvider unless a subclass sets
        /// one. The provider is copied once here, so a later change on the parent does not reach
        /// this node.
        /// </summary>
        protected TreeViewItemViewModel(ITreeViewItemViewModel parent)
        {
            if (parent != null)
            {
                Parent = parent;
                SummaryProvider = parent.SummaryProvider;
            }

            Children = new ObservableCollection<ITreeViewItemViewModel>();
            // The Can properties depend on the children, so adding or removing a child re-raises
            // them.
            Children.CollectionChanged += ChildrenCollectionChanged;

            // Each command is created once and calls a virtual handler, so subclasses change
            // behaviour by overriding the handler, not by replacing the command.
            RemoveCommand = new RelayCommand(Remove);
            RemoveResultsCommand = new RelayCommand(RemoveResults);
            RemoveTargetsCommand = new RelayCommand(RemoveTargets);
            ProcessCommand = new RelayCommand(Process);
            RenameCommand = new RelayCommand(Rename);
            EditFinishedCommand = new RelayCommand(EditFinished);
        }

        private void ChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseCanProperties();
        }

        public int Id { get; set; }

        public IReadOnlyDataSetProvider SummaryProvider { get; protected set; }

        public ObservableCollection<ITreeViewItemViewModel> Children { get; private set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // The equality check ends the upward chain and avoids repeated notifications.
                if (_isExpanded == value)
                    return;

                _isExpanded = value;

                RaisePropertyChanged(IsExpandedPropertyName);

                // Each ancestor's setter repeats this, so expanding a deep node opens every level
                // up to the root; collapsing is not passed upward.
                if (_isExpanded && Parent != null)
                    Parent.IsExpanded = true;
            }
        }
        
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;

                // When selection is not allowed, setting true stores false but still raises the
                // notification. GotFocus is still sent, because the check below tests value and
                // not the stored field.
                _isSelected = _allowSelection && value;
                RaisePropertyChanged(IsSelectedPropertyName);

                if (value)
                {
                    // The base SendContextChangedMessage does nothing, so only subclasses act on
                    // focus.
                    SendContextChangedMessage(ContextChangedType.GotFocus);
                }
            }
        }

        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                if (_isWorking == value)
                {
                    return;
                }

                _isWorking = value;

                RaisePropertyChanged(IsWorkingPropertyName);
                // Working state feeds IsWorkingOrQueued, so the Can properties are re-raised.
                RaiseCanProperties();
            }
        }

        public bool IsQueued
        {
            get { return _isQueued; }
            set
            {
                if (_isQueued == value)
                {
                    return;
                }

                _isQueued = value;

                RaisePropertyChanged(IsQueuedPropertyName);
                // Queued state also blocks the Can properties, so they are re-raised here too.
                RaiseCanProperties();
            }
        }

        public bool AllowDrop
        {
            get { return _allowDrop; }
            set
            {
                if (_allowDrop == value)
                {
                    return;
                }

                _allowDrop = value;
                RaisePropertyChanged(AllowDropPropertyName);
            }
        }

        public bool AllowSelection
        {
            get { return _allowSelection; }
            set
            {
                if (_allowSelection == value)
                {
                    return;
                }

                _allowSelection = value;

                RaisePropertyChanged(AllowSelectionPropertyName);
            }
        }

        public int ProgressCurrent
        {
            get { return _progressCurrent; }
            set
            {
                if (_progressCurrent == value)
                {
                    return;
                }

                _progressCurrent = value;

                RaisePropertyChanged(ProgressCurrentPropertyName);
            }
        }

        public int ProgressTotal
        {
            get { return _progressTotal; }
            set
            {
                if (_progressTotal == value)
                {
                    return;
                }

                _progressTotal = value;

                RaisePropertyChanged(ProgressTotalPropertyName);
            }
        }

        public bool IsProgressVisible
        {
            get { return _isProgressVisible; }
            set
            {
                if (_isProgressVisible == value)
                {
                    return;
                }

                _isProgressVisible = value;

                RaisePropertyChanged(IsProgressVisiblePropertyName);
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                if (_isInEditMode == value)
                {
                    return;
                }

                _isInEditMode = value;

                RaisePropertyChanged(IsInEditModePropertyName);
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value)
                {
                    return;
                }

                _isConnected = value;

                RaisePropertyChanged(IsConnectedPropertyName);
            }
        }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                if (_isError == value)
                {
                    return;
                }

                _isError = value;

                RaisePropertyChanged(IsErrorPropertyName);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // String comparison is by value, so setting an equal string raises nothing.
                if (_errorMessage == value)
                {
                    return;
                }

                _errorMessage = value;

                RaisePropertyChanged(ErrorMessagePropertyName);
            }
        }

        /// <summary>
        /// A null source is ignored. Each call resets progress to 0 of 100, shows the bar and adds
        /// another handler. That handler stays subscribed: StopListeningForProgress only hides the
        /// bar, so later events still update the counters.
        /// </summary>
        public void ListenForProgress(INotifyProgressUpdated<DataFileStatus> progressUpdated)
        {
            if (progressUpdated == null)
            {
                return;
            }

            ProgressCurrent = 0;
            ProgressTotal = 100;
            IsProgressVisible = true;
            progressUpdated.ProgressUpdated += (sender, args) =>
            {
                UpdateProgress(args.Progress, args.Total, args.Status);

                // For example progress 100 of total 100 hides the bar.
                if (ProgressCurrent >= ProgressTotal)
                {
                    StopListeningForProgress();
                }
            };
        }

        /// <summary>
        /// The base ignores status; overrides can use it as well as the counts.
        /// </summary>
        protected virtual void UpdateProgress(int progress, int total, DataFileStatus status)
        {
            ProgressCurrent = progress;
            ProgressTotal = total;
        }

        public void StopListeningForProgress()
        {
            IsProgressVisible = false;
        }

        protected bool IsWorkingOrQueued()
        {
            return IsWorking || IsQueued;
        }

        public virtual bool CanProcess
        {
            get
            {
                // For example, three children with only one able to process give true. No children
                // give false, so leaf nodes must override this to return anything but false.
                return IsWorkingOrQueued() ? false : Children.Count(x => x.CanProcess) > 0;
            }
        }

        
        public virtual bool CanRemoveTargets
        {
            get
            {
                return IsWorkingOrQueued() ? false : Children.Count(x => x.CanRemoveTargets) > 0;
            }
        }
        
        public virtual bool CanRemoveResults
        {
            get
            {
                return IsWorkingOrQueued() ? false : Children.Count(x => x.CanRemoveResults) > 0;
            }
        }

        /// <summary>
        /// These strings must match the property names for bindings to refresh.
        /// </summary>
        private void RaiseCanProperties()
        {
            RaisePropertyChanged("CanProcess");
            RaisePropertyChanged("CanRemoveTargets");
            RaisePropertyChanged("CanRemoveResults");
        }

        /// <summary>
        /// Depth-first, pre-order search of the descendants only; this node's own Id is not tested.
        /// Returns the first match, or null when none is found.
        /// </summary>
        public ITreeViewItemViewModel FindChild(int id)
        {
            foreach (ITreeViewItemViewModel item in Children)
            {
                if (item.Id == id)
                {
                    return item;
                }

                ITreeViewItemViewModel result = item.FindChild(id);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        #region Remove

        public RelayCommand RemoveCommand { get; set; }
        
        public virtual void Remove() { }
        #endregion

        #region RemoveResults

        public RelayCommand RemoveResultsCommand { get; set; }
        
        /// <summary>
        /// Raises only CanProcess and CanRemoveResults, not CanRemoveTargets.
        /// </summary>
        public virtual void RemoveResults()
        {
            RaisePropertyChanged("CanProcess");
            RaisePropertyChanged("CanRemoveResults");
        }
        #endregion

        #region RemoveTargets

        public RelayCommand RemoveTargetsCommand { get; set; }

        public virtual void RemoveTargets()
        {
            RaiseCanProperties();
        }
        #endregion

        #region Process

        public RelayCommand ProcessCommand { get; set; }

        public virtual void Process() 
        {
            RaiseCanProperties();
        }
        #endregion

        #region Rename

        public RelayCommand RenameCommand { get; set; }

        /// <summary>
        /// The base EditFinished does nothing, so leaving edit mode is up to subclasses.
        /// </summary>
        protected virtual void Rename()
        {
            IsInEditMode = true;
        }

        public RelayCommand EditFinishedCommand { get; set; }

        protected virtual void EditFinished() { }
        #endregion

        public string Name { get; set; }

        public ITreeViewItemViewModel Parent { get; set; }

        public virtual void SendContextChangedMessage(ContextChangedType messageType) { }
        
        /// <summary>
        /// The base accumulator only recurses, so ids appear only when a subclass override adds
        /// them.
        /// </summary>
        public ICollection<int> GetDataFileIds()
        {
            List<int> dataFileIds = new List<int>();
            AccumulateDataFileIds(dataFileIds);
            return dataFileIds;
        }
        protected virtual void AccumulateDataFileIds(ICollection<int> dataFileIds)
        {
            // The foreach casts each child to TreeViewItemViewModel, so a child of any other
            // ITreeViewItemViewModel type throws InvalidCastException.
            foreach (TreeViewItemViewModel child in Children)
            {
                child.AccumulateDataFileIds(dataFileIds);
            }
        }

        public ICollection<int> GetProjectCategoryValueIds()
        {
            List<int> projectCategoryValueIds = new List<int>();
            AccumulateProjectCategoryValueIds(projectCategoryValueIds);
            return projectCategoryValueIds;
        }
        /// <summary>
        /// Walks from this node up to the root, adding each positive Id. For example, node 7 under
        /// node 3 under a root with Id 0 yields [7, 3]; a repeated Id along the path would be added
        /// twice.
        /// </summary>
        protected virtual void AccumulateProjectCategoryValueIds(ICollection<int> projectCategoryValueIds)
        {
            if (Id > 0)
            {
                projectCategoryValueIds.Add(Id);
            }

            if (Parent != null && Parent is TreeViewItemViewModel)
            {
                (Parent as TreeViewItemViewModel).AccumulateProjectCategoryValueIds(projectCategoryValueIds);
            }
        }

        /// <summary>
        /// Includes this node when it is a T that passes validate. The HashSet drops duplicates,
        /// and the result has no set order.
        /// </summary>
        public IEnumerable<T> GetChildrenWhere<T>(Func<T, bool> validate) where T : class
        {
            HashSet<T> acc = new HashSet<T>();
            AccumulateChildrenWhere(acc, validate);
            return acc;
        }
        private void AccumulateChildrenWhere<T>(ICollection<T> acc, Func<T, bool> validate) where T : class
        {
            if ((this is T) && validate(this as T))
            {
                acc.Add(this as T);
            }

            // Unlike AccumulateDataFileIds, children that are not TreeViewItemViewModel are
            // skipped rather than cast, so their subtrees are not searched.
            foreach (ITreeViewItemViewModel child in Children)
            {
                if (child is TreeViewItemViewModel)
                {
                    (child as TreeViewItemViewModel).AccumulateChildrenWhere(acc, validate);
                }
            }

        }
    }
}
