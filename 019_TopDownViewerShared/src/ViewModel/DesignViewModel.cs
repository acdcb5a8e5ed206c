/*
 * Backs the study design viewer: it loads a project's categories, data files and result sets from
 * the provider and builds the file grid's columns from the categories. Loading starts when a
 * ProjectOpenedMessage arrives and runs on a pool task, and column building is posted to the UI
 * dispatcher. While IsEditing is true, each category or file change is wrapped in a
 * RelayProteinCommand, executed at once and appended to an undo log. Save clears the log and
 * broadcasts StudyDesignChangedMessage. Cancel undoes the log from last to first. Drag-reordering
 * of categories is attached to the list only while editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using TopDown.Chemistry;
using TopDown.Interfaces;
using TopDown.InstrumentData;
using TopDown.ResultReport;
using TopDown.Tools;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Dialogs;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.ValueConverters;
using TopDown.Viewer.Shared.Viewers;
using TopDown.Windows;
using TopDown.Windows.DragDrop;
using Application = System.Windows.Application;

namespace TopDown.Viewer.Shared.ViewModel
{
    /// <summary>
    /// Takes the viewer's category list and file grid in the constructor and works on those
    /// controls directly for drag/drop, selection and column binding.
    /// </summary>
    public class DesignViewModel : ViewerViewModelBase
    {
        /// <summary>
        /// Created on the viewer's first Loaded event. Its ListView is the category list only while
        /// IsEditing is true, so categories can be dragged only in edit mode.
        /// </summary>
        private ListViewDragDropManager<ProjectCategory> _dragDropManager;
        /// <summary>
        /// Controls taken from the viewer: the category list for drag/drop and the file grid for
        /// selected rows and the converter binding.
        /// </summary>
        private readonly ListView _lstProjectCategories;
        private readonly DataGrid _dgFiles;
        /// <summary>
        /// Undo log of the edits executed since editing began, in execution order. CancelCommandAux
        /// undoes it back to front, and both Save and Cancel empty it.
        /// </summary>
        private readonly List<IProteinCommand> _commands;

        #region project categories

        private RangeObservableCollection<ProjectCategory> _projectCategories;

        /// <summary>
        /// Replaced as a whole by LoadFromProvider. Edits use Add, Remove, Move and index
        /// assignment on the collection itself, and each of those is followed by
        /// BuildDataGridColumns so the grid columns follow this order.
        /// </summary>
        public RangeObservableCollection<ProjectCategory> ProjectCategories
        {
            get { return _projectCategories; }
            set
            {
                // Reference comparison, so assigning the same collection again raises no
                // PropertyChanged. The other setters below follow the same pattern.
                if (_projectCategories == value)
                {
                    return;
                }

                _projectCategories = value;
                RaisePropertyChanged("ProjectCategories");
            }
        }

        #endregion

        #region DataFiles

        /// <summary>
        /// The <see cref="DataFiles" /> property's name.
        /// </summary>
        public const string DataFilesPropertyName = "DataFiles";

        /// <summary>
        /// One DataFileLevelViewModel per data file summary returned by the provider.
        /// </summary>
        private ObservableCollection<DataFileLevelViewModel> _dataFiles;

        /// <summary>
        /// Sets and gets the DataFiles property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DataFileLevelViewModel> DataFiles
        {
            get
            {
                return _dataFiles;
            }

            set
            {
                if (_dataFiles == value)
                {
                    return;
                }

                _dataFiles = value;
                RaisePropertyChanged(DataFilesPropertyName);
            }
        }

        #endregion

        #region SearchTargets

        /// <summary>
        /// The <see cref="SearchTargets" /> property's name.
        /// </summary>
        public const string SearchTargetsPropertyName = "SearchTargets";

        private RangeObservableCollection<SearchTarget> _searchTargets;

        /// <summary>
        /// Sets and gets the SearchTargets property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeObservableCollection<SearchTarget> SearchTargets
        {
            get
            {
                return _searchTargets;
            }

            set
            {
                if (_searchTargets == value)
                {
                    return;
                }

                _searchTargets = value;
                RaisePropertyChanged(SearchTargetsPropertyName);
            }
        }

        #endregion

        #region IsReadingDataFile

        /// <summary>
        /// The <see cref="IsReadingDataFile" /> property's name.
        /// </summary>
        public const string IsReadingDataFilePropertyName = "IsReadingDataFile";

        /// <summary>
        /// True from the start of HandleFiles until its background task ends, including when the
        /// task ends with an exception.
        /// </summary>
        private bool _isReadingDataFile;

        /// <summary>
        /// Sets and gets the IsReadingDataFile property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsReadingDataFile
        {
            get
            {
                return _isReadingDataFile;
            }

            set
            {
                if (_isReadingDataFile == value)
                {
                    return;
                }

                _isReadingDataFile = value;
                RaisePropertyChanged(IsReadingDataFilePropertyName);
            }
        }
        #endregion

        #region CanEdit

        /// <summary>
        /// The <see cref="CanEdit" /> property's name.
        /// </summary>
        public const string CanEditPropertyName = "CanEdit";

        private bool _canEdit;

        /// <summary>
        /// Sets and gets the CanEdit property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }

            set
            {
                if (_canEdit == value)
                {
                    return;
                }

                _canEdit = value;
                RaisePropertyChanged(CanEditPropertyName);
            }
        }

        #endregion

        #region IsEditing

        /// <summary>
        /// The <see cref="IsEditing" /> property's name.
        /// </summary>
        public const string IsEditingPropertyName = "IsEditing";

        /// <summary>
        /// Edit-mode flag: set by EditCommand and cleared by Save and Cancel. Its setter also
        /// refreshes command enablement and drag/drop.
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// Sets and gets the IsEditing property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }

            set
            {
                if (_isEditing == value)
                {
                    return;
                }

                _isEditing = value;
                RaisePropertyChanged(IsEditingPropertyName);
                // Runs after the notification, so the commands re-query ShouldBeEnabled with the
                // new value. It expects viewer_Loaded to have already created the drag manager.
                HandleIsEditingChanged();
            }
        }

        #endregion

        #region DataGridColumns

        /// <summary>
        /// The <see cref="DataGridColumns" /> property's name.
        /// </summary>
        public const string DataGridColumnsPropertyName = "DataGridColumns";

        /// <summary>
        /// Column set for the file grid, rebuilt in full by BuildDataGridColumns. Its contents are
        /// changed only inside that method's Dispatcher callback.
        /// </summary>
        private ObservableCollection<DataGridColumn> _dataGridColumns;

        /// <summary>
        /// Sets and gets the DataGridColumns property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DataGridColumn> DataGridColumns
        {
            get
            {
                return _dataGridColumns;
            }

            set
            {
                if (_dataGridColumns == value)
                {
                    return;
                }

                _dataGridColumns = value;
                RaisePropertyChanged(DataGridColumnsPropertyName);
            }
        }

        #endregion

        #region SelectedProjectCategory

        /// <summary>
        /// The <see cref="SelectedProjectCategory" /> property's name.
        /// </summary>
        public const string SelectedProjectCategoryPropertyName = "SelectedProjectCategory";

        private ProjectCategory _selectedProjectCategory;

        /// <summary>
        /// Sets and gets the SelectedProjectCategory property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProjectCategory SelectedProjectCategory
        {
            get
            {
                return _selectedProjectCategory;
            }

            set
            {
                if (_selectedProjectCategory == value)
                {
                    return;
                }

                _selectedProjectCategory = value;
                RaisePropertyChanged(SelectedProjectCategoryPropertyName);
                // IsProjectCategorySelected is derived from this property and has no setter of its
                // own, so its change is announced here.
                RaisePropertyChanged("IsProjectCategorySelected");
            }
        }

        public bool IsProjectCategorySelected
        {
            get { return SelectedProjectCategory != null; }
        }

        #endregion

        #region SelectedDataFile

        /// <summary>
        /// The <see cref="SelectedDataFile" /> property's name.
        /// </summary>
        public const string SelectedDataFilePropertyName = "SelectedDataFile";

        private DataFileLevelViewModel _selectedDataFile;

        /// <summary>
        /// Sets and gets the SelectedDataFile property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DataFileLevelViewModel SelectedDataFile
        {
            get
            {
                return _selectedDataFile;
            }

            set
            {
                if (_selectedDataFile == value)
                {
                    return;
                }

                _selectedDataFile = value;
                RaisePropertyChanged(SelectedDataFilePropertyName);
                // AreDataFilesSelected is derived from SelectedDataFile, so it is announced
                // together with it.
                RaisePropertyChanged("AreDataFilesSelected");
            }
        }

        public bool AreDataFilesSelected
        {
            get { return SelectedDataFile != null; }
        }

        #endregion

        #region DataFileBeingProcessed

        /// <summary>
        /// The <see cref="DataFileBeingProcessed" /> property's name.
        /// </summary>
        public const string DataFileBeingProcessedPropertyName = "DataFileBeingProcessed";

        /// <summary>
        /// Name of the file HandleFiles is working on; it is "(none)" before the first file is
        /// reached.
        /// </summary>
        private string _dataFileBeingProcessed;

        /// <summary>
        /// Sets and gets the DataFileBeingProcessed property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string DataFileBeingProcessed
        {
            get
            {
                return _dataFileBeingProcessed;
            }

            set
            {
                if (_dataFileBeingProcessed == value)
                {
                    return;
                }

                _dataFileBeingProcessed = value;
                RaisePropertyChanged(DataFileBeingProcessedPropertyName);
            }
        }

        #endregion

        #region DataFileProgressValue

        /// <summary>
        /// The <see cref="DataFileProgressValue" /> property's name.
        /// </summary>
        public const string DataFileProgressValuePropertyName = "DataFileProgressValue";

        /// <summary>
        /// Reset to 0 by HandleFiles before its background task starts.
        /// </summary>
        private double _dataFileProgressValue;

        /// <summary>
        /// Sets and gets the DataFileProgressValue property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double DataFileProgressValue
        {
            get
            {
                return _dataFileProgressValue;
            }

            set
            {
                if (_dataFileProgressValue == value)
                {
                    return;
                }

                _dataFileProgressValue = value;
                RaisePropertyChanged(DataFileProgressValuePropertyName);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The drag manager is not created here but in viewer_Loaded. The project data arrives
        /// later, through ProjectOpenedMessage.
        /// </summary>
        public DesignViewModel(DesignViewer viewer)
            : base(viewer)
        {
            viewer.Loaded += viewer_Loaded;

            _lstProjectCategories = viewer.lstProjectCategories;
            _dgFiles = viewer.dgFiles;

            _commands = new List<IProteinCommand>();

            DataGridColumns = new ObservableCollection<DataGridColumn>();

            InitCommands();
        }

        /// <summary>
        /// Edit, Save, Cancel and ViewParameters have no CanExecute. Every other command uses
        /// ShouldBeEnabled, so it works only while IsEditing is true.
        /// </summary>
        private void InitCommands()
        {
            EditCommand = new RelayCommand(EditCommandAux);
            SaveCommand = new RelayCommand(SaveCommandAux);
            CancelCommand = new RelayCommand(CancelCommandAux);
            ViewParametersCommand = new RelayCommand(ViewParametersAux);

            AddProjectCategoryCommand = new RelayCommand(AddProjectCategoryAux, ShouldBeEnabled);
            EditProjectCategoryCommand = new RelayCommand(EditProjectCategoryAux, ShouldBeEnabled);
            RemoveProjectCategoryCommand = new RelayCommand(RemoveProjectCategoryAux, ShouldBeEnabled);

            AddDataFilesCommand = new RelayCommand(AddDataFilesAux, ShouldBeEnabled);
            RemoveSelectedDataFilesCommand = new RelayCommand(RemoveSelectedDataFilesAux, ShouldBeEnabled);

            AddResultSetsCommand = new RelayCommand(AddResultSetsAux, ShouldBeEnabled);
        }

        /// <summary>
        /// Tells bound controls to call ShouldBeEnabled again for the category and file commands,
        /// then attaches or detaches the category list from the drag manager.
        /// </summary>
        private void HandleIsEditingChanged()
        {
            AddProjectCategoryCommand.RaiseCanExecuteChanged();
            EditProjectCategoryCommand.RaiseCanExecuteChanged();
            RemoveProjectCategoryCommand.RaiseCanExecuteChanged();

            AddDataFilesCommand.RaiseCanExecuteChanged();
            RemoveSelectedDataFilesCommand.RaiseCanExecuteChanged();

            // A null ListView leaves the drag manager without a list, so dragging categories stops
            // when editing ends.
            _dragDropManager.ListView = IsEditing ? _lstProjectCategories : null;
        }

        private bool ShouldBeEnabled()
        {
            return IsEditing;
        }

        /// <summary>
        /// Execute runs before the command is logged. If Execute throws, the command is not
        /// recorded and a later Cancel will not try to undo it.
        /// </summary>
        private void AddandExecuteCommand(IProteinCommand command)
        {
            command.Execute();
            _commands.Add(command);
        }

        #region ViewParameters

        public RelayCommand ViewParametersCommand { get; set; }

        /// <summary>
        /// Builds the dialog from the current Provider and shows it modally, blocking until it
        /// closes.
        /// </summary>
        private void ViewParametersAux()
        {
            ParametersDialog paramDialog = ParametersDialog.CreateFromRepositoryFactory(Provider);
            paramDialog.ShowDialog();
        }

        #endregion

        #endregion

        /// <summary>
        /// Loaded can fire more than once for a WPF element. The null check keeps this to one
        /// manager, with its drop handlers subscribed once.
        /// </summary>
        private void viewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (_dragDropManager == null)
            {
                _dragDropManager = new ListViewDragDropManager<ProjectCategory>
                                   { UseDefaultCursors = false };
                _dragDropManager.ProcessDrop += _dragDropManager_ProcessDrop;
                _dragDropManager.DropFinished += _dragDropManager_DropFinished;
            }
        }

        /// <summary>
        /// Lets the base class handle the message first, then reloads this view's data for the
        /// newly opened project.
        /// </summary>
        protected override void HandleMessage(ProjectOpenedMessage message)
        {
            base.HandleMessage(message);
            Clear();
            LoadData();
        }

        private void Clear()
        {
        }

        /// <summary>
        /// Runs off the UI thread. Columns are built after LoadFromProvider because
        /// BuildDataGridColumns reads ProjectCategories, and that method posts its own work to the
        /// UI thread.
        /// </summary>
        private void LoadData()
        {
            Task.Factory.StartNew(() =>
            {
                LoadFromProvider(Provider);
                BuildDataGridColumns();
            });
        }

        /// <summary>
        /// Replaces the category, data file and result set collections with new ones filled from
        /// the provider. The undo log and IsEditing are left as they are.
        /// </summary>
        private void LoadFromProvider(IReadOnlyDataSetProvider provider)
        {
            ProjectCategories = new RangeObservableCollection<ProjectCategory>(provider.GetProjectCategories());
            var sampleFiles = provider.GetDataFileSummaries();
            DataFiles = new RangeObservableCollection<DataFileLevelViewModel>(
                sampleFiles.Select(x => new DataFileLevelViewModel { DataFile=x}));
            ResultSets = new ObservableCollection<IResultSetSummary>(provider.GetResultSets());
        }

        /// <summary>
        /// Records a manual level change on a data file as an undoable step. The sender must be a
        /// DataFileLevelViewModel, or ArgumentNullException is thrown. The description joins the
        /// two level names, for example "Low -&gt; High", and undoing the step rebuilds the grid
        /// columns.
        /// </summary>
        private void LevelManuallyChanged(object sender, LevelManuallyChangedEventArgs e)
        {
            DataFileLevelViewModel dataFileLevelViewModel = sender as DataFileLevelViewModel;
            if (dataFileLevelViewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }
            var pc = e.OriginalLevel;
            var nc = e.NewLevel;

            RelayProteinCommand command = new RelayProteinCommand("Manually Change Level",
                                                                  string.Format("{0} -> {1}",
                                                                                e.OriginalLevel.Name,
                                                                                e.NewLevel.Name),
                                                                  () =>
                                                                  {
                                                                  },
                                                                  () => BuildDataGridColumns());
            AddandExecuteCommand(command);
        }

        /// <summary>
        /// Rebuilds the file grid's columns: a read-only, star-width "File Name" text column bound
        /// to Name, then one combo box column per category.
        /// </summary>
        private void BuildDataGridColumns()
        {
            // DataGridColumn objects are UI elements, and LoadData calls this method from a pool
            // thread. BeginInvoke is asynchronous, so the caller returns before the columns
            // change.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // A full clear and rebuild keeps the columns in the current ProjectCategories
                // order.
                DataGridColumns.Clear();

                DataGridColumns.Add(new DataGridTextColumn
                                    {
                                        Header = "File Name",
                                        Binding = new Binding("Name"),
                                        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                                        IsReadOnly = true
                                    });

                // One converter is shared by every category column. Its DataFile property is bound
                // to the grid's SelectedItem so each conversion knows which file row is current,
                // and ConverterParameter carries the column's category.
                var dataFileConverter = new CustomConverter();
                BindingOperations.SetBinding(dataFileConverter, CustomConverter.DataFileProperty,
                    new Binding("SelectedItem") { Source = _dgFiles });

                // Categories [Treatment, Time] give the columns File Name, Treatment, Time, in
                // list order.
                foreach (ProjectCategory factor in ProjectCategories)
                {
                    // The new ObservableCollection copies the category's values at build time, so
                    // later changes to CategoryValues appear only after the next rebuild.
                    var dgColumn = new DataGridComboBoxColumn
                    {
                        Header = factor.Name,
                        ItemsSource = new ObservableCollection<ProjectCategoryValue>(factor.CategoryValues),
                        SelectedItemBinding = new Binding(".")
                        {
                            Mode = BindingMode.TwoWay,
                            Converter = dataFileConverter,
                            ConverterParameter = new object[] { factor }
                        },
                        DisplayMemberPath = "Name"
                    };

                    DataGridColumns.Add(dgColumn);
                }
            }));
        }

        #region Drag/Drop

        /// <summary>
        /// Marks the drop as a move and records it as an undoable reorder. The indices are copied
        /// into locals for the lambdas, and undo swaps them: a drop from 0 to 2 executes Move(0,2),
        /// turning [A,B,C] into [B,C,A], and undo runs Move(2,0), restoring [A,B,C].
        /// </summary>
        private void _dragDropManager_ProcessDrop(object sender, ProcessDropEventArgs<ProjectCategory> e)
        {
            int oldIndex = e.OldIndex;
            int newIndex = e.NewIndex;

            e.Effects = DragDropEffects.Move;

            // setup command
            RelayProteinCommand relayCommand = new RelayProteinCommand("Change Factor Order", "",
                                                                       () => SwapFactors(oldIndex, newIndex, Provider),
                                                                       () => SwapFactors(newIndex, oldIndex, Provider));
            AddandExecuteCommand(relayCommand);
        }

        #region Swap

        /// <summary>
        /// Move shifts the item while keeping the relative order of the others. The columns are
        /// rebuilt afterwards because their order follows ProjectCategories.
        /// </summary>
        private void SwapFactors(int oldIndex, int newIndex, IReadOnlyDataSetProvider factory)
        {
            ProjectCategory selectedFactor = ProjectCategories[oldIndex];
            if (oldIndex > -1)
            {
                ProjectCategories.Move(oldIndex, newIndex);
            }
            else
            {
                ProjectCategories.Insert(newIndex, selectedFactor);
            }

            BuildDataGridColumns();
        }

        private void _dragDropManager_DropFinished(object sender, EventArgs e)
        {
        }

        #endregion
        #endregion

        #region EditCommand

        public RelayCommand EditCommand { get; private set; }

        /// <summary>
        /// Going through the IsEditing setter enables the editing commands and the category
        /// drag/drop.
        /// </summary>
        private void EditCommandAux()
        {
            IsEditing = true;
        }

        #endregion

        #region SaveCommand

        public RelayCommand SaveCommand { get; private set; }

        /// <summary>
        /// Each edit was already applied by its command when it was added. Saving therefore only
        /// empties the undo log, leaves edit mode and sends StudyDesignChangedMessage with the
        /// Provider through the default Messenger.
        /// </summary>
        private void SaveCommandAux()
        {
            _commands.Clear();
            IsEditing = false;
            Messenger.Default.Send(new StudyDesignChangedMessage(Provider));
        }

        #endregion

        #region CancelCommand

        public RelayCommand CancelCommand { get; private set; }

        private void CancelCommandAux()
        {
            // Back to front so that each undo sees the state its own execute left behind. For
            // example, after "add A" then "move A", the move is undone before A is removed.
            for (int i = _commands.Count - 1; i >= 0; i--)
            {
                _commands[i].UnDo();
            }
            // Emptied after undoing, so a second Cancel has nothing left to revert.
            _commands.Clear();
            IsEditing = false;
        }

        #endregion

        #region AddProjectCategoryCommand

        public RelayCommand AddProjectCategoryCommand { get; private set; }

        /// <summary>
        /// Opens the dialog on a new active category placed one level above the current highest,
        /// then records adding it as an undoable step.
        /// </summary>
        private void AddProjectCategoryAux()
        {
            int nextLevel = 1;
            if (ProjectCategories.Count > 0)
            {
                // Levels 1 and 3 give 4; an empty list keeps the starting value 1.
                nextLevel = ProjectCategories.Max(x => x.Level) + 1;
            }

            // The dialog is owned by the main window, so it stays above it while open.
            AddEditProjectCategoryDialog dialog = new AddEditProjectCategoryDialog(new ProjectCategory
            {
                Active = true,
                Level = nextLevel
            }) { Owner = Application.Current.MainWindow };
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; only true counts as confirmed, and null or false
            // adds nothing.
            if (result.HasValue && result.Value)
            {
                ProjectCategory newProjectCategory = dialog.DataContext as ProjectCategory;
                // Selection is set before the command runs, so the new category is already
                // selected when AddFactor appends it.
                SelectedProjectCategory = newProjectCategory;

                // setup command
                var command = new RelayProteinCommand("Add Factor", newProjectCategory.Name,
                                                      () => AddFactor(newProjectCategory, Provider),
                                                      () => RemoveFactor(newProjectCategory, Provider));
                AddandExecuteCommand(command);
            }
        }

        #endregion

        #region EditProjectCategoryCommand

        public RelayCommand EditProjectCategoryCommand { get; private set; }

        /// <summary>
        /// Does nothing without a selection. Otherwise it lets the dialog work on the selected
        /// category and records the result as an undoable edit.
        /// </summary>
        private void EditProjectCategoryAux()
        {
            if (SelectedProjectCategory == null)
            {
                return;
            }

            // Snapshot taken before the dialog receives the live object. Undo passes it to
            // EditFactor, which puts it back in place of the category with the same Id.
            ProjectCategory categoryClone = SelectedProjectCategory.Clone();

            AddEditProjectCategoryDialog dialog = new AddEditProjectCategoryDialog(SelectedProjectCategory)
            { Owner = Application.Current.MainWindow };
            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                ProjectCategory category = dialog.DataContext as ProjectCategory;
                if (category == null)
                {
                    return;
                }

                // The live selected object after the dialog. Execute swaps it into the list
                // position of the category that has its Id.
                ProjectCategory newCategory = SelectedProjectCategory;
                RelayProteinCommand command = new RelayProteinCommand("Edit Factor", newCategory.Name,
                                                                      () => EditFactor(newCategory, Provider),
                                                                      () => EditFactor(categoryClone, Provider));
                AddandExecuteCommand(command);
            }
        }

        #endregion

        #region RemoveProjectCategoryCommand

        public RelayCommand RemoveProjectCategoryCommand { get; private set; }

        /// <summary>
        /// Captures the selected instance so undo can re-add that same object. AddFactor appends,
        /// so an undone removal puts the category at the end of the list.
        /// </summary>
        private void RemoveProjectCategoryAux()
        {
            if (SelectedProjectCategory != null)
            {
                ProjectCategory removedFactor = SelectedProjectCategory;
                RelayProteinCommand command = new RelayProteinCommand("Remove Factor", removedFactor.Name,
                                                                      () => RemoveFactor(removedFactor, Provider),
                                                                      () => AddFactor(removedFactor, Provider));
                AddandExecuteCommand(command);
            }
        }

        #endregion

        #region Sharedland

        /// <summary>
        /// With isNewFactor false the category is not added to the list, and only the value
        /// assignment and column rebuild run.
        /// </summary>
        private void AddFactor(ProjectCategory category, IReadOnlyDataSetProvider factory, bool isNewFactor = true)
        {
            if (isNewFactor)
            {
                ProjectCategories.Add(category);
            }

            AssignDataFilesToValues(category);

            BuildDataGridColumns();
        }

        /// <summary>
        /// Finds the entry with the same Id and assigns into its index, so the category keeps its
        /// position. SingleOrDefault throws if two entries share that Id, and the replacement
        /// becomes the selection.
        /// </summary>
        private void EditFactor(ProjectCategory category, IReadOnlyDataSetProvider factory)
        {
            ProjectCategory oldCategory = ProjectCategories.SingleOrDefault(x => x.Id == category.Id);
            int index = ProjectCategories.IndexOf(oldCategory);
            ProjectCategories[index] = category;

            SelectedProjectCategory = category;

            BuildDataGridColumns();
        }

        /// <summary>
        /// Removal uses the collection's equality test; if the category is not present, the list is
        /// unchanged, but the columns are still rebuilt.
        /// </summary>
        private void RemoveFactor(ProjectCategory factor, IReadOnlyDataSetProvider factory)
        {
            ProjectCategories.Remove(factor);
            BuildDataGridColumns();
        }

        private void AssignDataFilesToValues(ProjectCategory category)
        {
        }

        private void SyncDataFileWithNewLevels(ProjectCategory category)
        {
        }
        #endregion

        #region Files
        public RelayCommand AddDataFilesCommand { get; set; }

        /// <summary>
        /// Lets the user pick several files and hands every chosen path to HandleFiles; cancelling
        /// the dialog does nothing.
        /// </summary>
        private void AddDataFilesAux()
        {
            OpenFileDialog ofd = new OpenFileDialog
                                 {
                                     Multiselect = true
                                 };
            var result = ofd.ShowDialog();
            if (result.HasValue && result.Value)
            {
                HandleFiles(ofd.FileNames);
            }
        }

        public RelayCommand RemoveSelectedDataFilesCommand { get; set; }

        /// <summary>
        /// ToList takes a snapshot of the selected rows, so later selection changes do not alter
        /// what this command's delegates receive.
        /// </summary>
        private void RemoveSelectedDataFilesAux()
        {
            var deadFiles = _dgFiles.SelectedItems.Cast<DataFileLevelViewModel>().ToList();
            // The description counts the snapshot, for example "3 files." for three selected rows.
            var command = new RelayProteinCommand("Remove Data Files", string.Format( "{0} files.", deadFiles.Count),
                                                  () => DeleteDataFiles(deadFiles, Provider),
                                                  () => AddDataFiles(deadFiles, Provider));
            AddandExecuteCommand(command);
        }

        private void AddDataFiles(IEnumerable<DataFileLevelViewModel> dataFileLevelViewModels, IReadOnlyDataSetProvider provider)
        {
        }

        private void DeleteDataFiles(IEnumerable<DataFileLevelViewModel> dataFileLevelViewModels, IReadOnlyDataSetProvider factory)
        {
        }

        /// <summary>
        /// The busy flags and progress are set on the calling thread before the task starts, so the
        /// UI shows the busy state at once. The finally block clears IsReadingDataFile however the
        /// task ends.
        /// </summary>
        internal void HandleFiles(string[] filePaths)
        {
            IsReadingDataFile = true;
            DataFileBeingProcessed = "(none)";
            DataFileProgressValue = 0;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    int totalFiles = 0;
                    foreach (var filePath in filePaths)
                    {
                        FileInfo dfpFileInfo = new FileInfo(filePath);
                        // FileInfo.Name is the file name with extension and without its directory.
                        DataFileBeingProcessed = dfpFileInfo.Name;
                        IInstrumentDataFileReader reader = null;
                        throw new Exception("Fix me, can't handle any files!");
                    }
                }
                finally
                {
                    IsReadingDataFile = false;
                }
            });
        }

        #endregion

        #region ResultSets

        #region ResultSets

        /// <summary>
        /// The <see cref="ResultSets" /> property's name.
        /// </summary>
        public const string ResultSetsPropertyName = "ResultSets";

        /// <summary>
        /// Result set summaries loaded from the provider by LoadFromProvider.
        /// </summary>
        private ObservableCollection<IResultSetSummary> _resultSets;

        /// <summary>
        /// Sets and gets the ResultSets property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<IResultSetSummary> ResultSets
        {
            get
            {
                return _resultSets;
            }

            set
            {
                if (_resultSets == value)
                {
                    return;
                }

                _resultSets = value;
                RaisePropertyChanged(ResultSetsPropertyName);
            }
        }

        #endregion

        #region SelectedResultSet

        /// <summary>
        /// The <see cref="SelectedResultSet" /> property's name.
        /// </summary>
        public const string SelectedResultSetPropertyName = "SelectedResultSet";

        private IResultSetSummary _selectedResultSet;

        /// <summary>
        /// Sets and gets the SelectedResultSet property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public IResultSetSummary SelectedResultSet
        {
            get
            {
                return _selectedResultSet;
            }

            set
            {
                if (_selectedResultSet == value)
                {
                    return;
                }

                _selectedResultSet = value;
                RaisePropertyChanged(SelectedResultSetPropertyName);
            }
        }

        #endregion

        #region IsAddingResultSets

        /// <summary>
        /// The <see cref="IsAddingResultSets" /> property's name.
        /// </summary>
        public const string IsAddingResultSetsPropertyName = "IsAddingResultSets";

        private bool _isAddingResultSets;

        /// <summary>
        /// Sets and gets the IsAddingResultSets property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsAddingResultSets
        {
            get
            {
                return _isAddingResultSets;
            }

            set
            {
                if (_isAddingResultSets == value)
                {
                    return;
                }

                _isAddingResultSets = value;
                RaisePropertyChanged(IsAddingResultSetsPropertyName);
            }
        }

        #endregion

        #region ResultSetMessage

        /// <summary>
        /// The <see cref="ResultSetMessage" /> property's name.
        /// </summary>
        public const string ResultSetMessagePropertyName = "ResultSetMessage";

        private string _resultSetMessage;

        /// <summary>
        /// Sets and gets the ResultSetMessage property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ResultSetMessage
        {
            get
            {
                return _resultSetMessage;
            }

            set
            {
                if (_resultSetMessage == value)
                {
                    return;
                }

                _resultSetMessage = value;
                RaisePropertyChanged(ResultSetMessagePropertyName);
            }
        }

        #endregion

        #region ResultSetProgressValue

        /// <summary>
        /// The <see cref="ResultSetProgressValue" /> property's name.
        /// </summary>
        public const string ResultSetProgressValuePropertyName = "ResultSetProgressValue";

        private double _resultSetProgressValue;

        /// <summary>
        /// Sets and gets the ResultSetProgressValue property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ResultSetProgressValue
        {
            get
            {
                return _resultSetProgressValue;
            }

            set
            {
                if (_resultSetProgressValue == value)
                {
                    return;
                }

                _resultSetProgressValue = value;
                RaisePropertyChanged(ResultSetProgressValuePropertyName);
            }
        }

        #endregion

        public RelayCommand AddResultSetsCommand { get; set; }

        /// <summary>
        /// Asks for one file; the filter string pairs a display label with the *.pds pattern,
        /// separated by "|".
        /// </summary>
        private void AddResultSetsAux()
        {
            OpenFileDialog ofd = new OpenFileDialog
                                 {
                                     Multiselect = false,
                                     Filter = "Proteomics Data set|*.pds"
                                 };
            var result = ofd.ShowDialog();
            if (result.HasValue && result.Value )
            {
            }
        }

        #endregion
    }
}
