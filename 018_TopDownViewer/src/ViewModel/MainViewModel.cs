/*
 * Drives the main window: it sets up the commands, the welcome-page actions and a recent-files
 * list kept in user settings, then opens a startup file if the App stored one. Every way of
 * opening a file (the dialog, a recent-file entry, drag-and-drop, the startup file) ends in
 * OpenResultFile. That method opens the SQLite result repository on a worker thread and checks it
 * for false-discovery estimates. It then rebuilds the viewer panes and broadcasts a
 * ProjectOpenedMessage through the default Messenger. Loading state and progress text are bindable
 * properties, and _existingRecentFilePaths mirrors RecentFiles to prevent duplicates.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using TopDown.Database.ResultDataSet;
using TopDown.Viewer.Shared;
using TopDown.Viewer.Shared.Dialogs;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.Viewers;
using TopDown.Windows;
using TopDown.Windows.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TopDown.Viewer.ViewModel
{
  public class MainViewModel : ViewModelInitializeBase
  {
    /// <summary>
    /// Holds the paths already in RecentFiles so neither InitRecentFiles nor AddRecentFile adds the
    /// same path twice; the default string comparer makes the match case-sensitive.
    /// </summary>
    private readonly HashSet<string> _existingRecentFilePaths = new HashSet<string>();

    #region Construction and Initialization

    public MainViewModel()
    {
      // Register the method that shows unhandled exceptions.

      Logger.RegisterGlobalExceptionHandlers(ShowException);

      Initialize();
    }

    protected override void InitializeSync()
    {
      InitializeCommands();
      InitializeFrontPageActions();

      // AddRecentFile depends on RecentFiles, which InitRecentFiles creates.
      InitRecentFiles();
    }

    protected override async Task InitializeAsync()
    {
      // Opens the file the App stored from the command line or from activation data, if there was
      // one.
      await CheckStartupFile();
    }

    private void InitializeFrontPageActions()
    {
      FrontPageActions = new ObservableCollection<IFrontPageAction>
      {
        new FrontPageAction("Learn about Top-Down Proteomics",
          "Visit our web site to learn more about intact protein analysis.",
          new BitmapImage(new Uri("../Images/cloud383.png", UriKind.Relative)),
          () => { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.intact-protein.example") { UseShellExecute = true }); }),
        new FrontPageAction("Open result file",
          "Access a top-down result file from your local file system.",
          new BitmapImage(new Uri("../Images/file186.png", UriKind.Relative)),
          OpenFileAux)
      };
    }

    private void InitializeViewers(bool hasFalseDiscoveryEstimates)
    {
      // Unregister messages from existing viewer models.

      if (Panes != null && Panes.Count > 0)
      {
        foreach (var pane in Panes)
          Messenger.Default.Unregister(pane);
      }

      // Each file load gets fresh viewer instances. For example, a file with estimates yields six
      // panes (Design, ResultCentric, ProteoformCentric, Compare, Stats, Report); a file without
      // them yields five, with Report always last.
      Panes = new RangeObservableCollection<FrameworkElement>
      {
        new DesignViewer(),
        new ResultCentricViewer(),
        new ProteoformCentricViewer(),
        new CompareViewer()
      };

      if (hasFalseDiscoveryEstimates)
        Panes.Add(new StatsViewer());

      Panes.Add(new ReportViewer());

      SelectedPane = Panes.First();
    }

    private async Task CheckStartupFile()
    {
      // A missing key in Application.Properties reads as null, so with no startup file nothing is
      // opened.
      if (System.Windows.Application.Current.Properties[ App.StartupFilenamePropertyName ] != null)
      {
        var filename = System.Windows.Application.Current.Properties[ App.StartupFilenamePropertyName ].ToString();
        await OpenResultFile(new FileInfo(filename));
      }
    }

    private void ShowException(Exception ex)
    {
      // Recurses down the InnerException chain, showing one message box per exception, outermost
      // first; the null check ends the recursion.
      if (ex != null)
      {
        MessageBox.Show(ex.ToString());
        if (ex.InnerException != null)
          ShowException(ex.InnerException);
      }
    }

    #endregion Construction and Initialization

    #region Properties

    public const string ApplicationNamePropertyName = "ApplicationName";

    public string ApplicationName
    {
      get
      {
        return "Top Down Viewer™";
      }
    }

    public const string ApplicationTitlePropertyName = "ApplicationTitle";

    public string ApplicationTitle
    {
      get
      {
        // With a file loaded this gives "name - app name", for example "run1.tdReport - Top Down
        // Viewer™"; otherwise it gives only the application name.
        return LoadedProjectFileInfo != null ? string.Format("{0} - {1}", LoadedProjectFileInfo.Name, ApplicationName) : ApplicationName;
      }
    }

    public const string LoadedProjectFileInfoPropertyName = "LoadedProjectFileInfo";
    private FileInfo _loadedProjectFileInfo = null;

    public FileInfo LoadedProjectFileInfo
    {
      get
      {
        return _loadedProjectFileInfo;
      }

      set
      {
        if (_loadedProjectFileInfo == value)
          return;

        _loadedProjectFileInfo = value;
        // ApplicationTitle is computed from this property, so its change is raised here too,
        // because it has no setter of its own.
        RaisePropertyChanged(LoadedProjectFileInfoPropertyName);
        RaisePropertyChanged(ApplicationTitlePropertyName);
      }
    }

    public const string RecentFilesPropertyName = "RecentFiles";
    private ObservableCollection<FileInfo> _recentFiles = null;

    public ObservableCollection<FileInfo> RecentFiles
    {
      get
      {
        return _recentFiles;
      }

      set
      {
        if (_recentFiles == value)
          return;

        _recentFiles = value;
        RaisePropertyChanged(RecentFilesPropertyName);
      }
    }

    public void AddRecentFile(FileInfo fileInfo)
    {
      // The file is added only if it still exists on disk and its full path is not in the set.
      if (fileInfo.Exists && !_existingRecentFilePaths.Contains(fileInfo.FullName))
      {
        RecentFiles.Add(fileInfo);
        _existingRecentFilePaths.Add(fileInfo.FullName);

        // The setting is a ';'-separated list, so the separator is added only when something is
        // already stored.
        if (!string.IsNullOrEmpty(Properties.Settings.Default.RecentFilePaths))
          Properties.Settings.Default.RecentFilePaths += ";" + fileInfo.FullName;
        else
          Properties.Settings.Default.RecentFilePaths = fileInfo.FullName;

        Properties.Settings.Default.Save();
      }
    }

    private void InitRecentFiles()
    {
      const int MAX_FILES = 10;

      int count = 0;

      RecentFiles = new ObservableCollection<FileInfo>();
      // Empty segments are dropped, so a stored value like "a;;b" yields only a and b.
      string[] paths = Properties.Settings.Default.RecentFilePaths.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

      foreach (var path in paths)
      {
        // Stale or duplicate entries are skipped and do not count toward the limit of ten.
        if (File.Exists(path) && !_existingRecentFilePaths.Contains(path))
        {
          RecentFiles.Add(new FileInfo(path));
          _existingRecentFilePaths.Add(path);
          count++;
        }

        if (count >= MAX_FILES)
          break;
      }

      // Rewrites the setting to hold only the files kept here. For example, if the stored value is
      // "a;b;c" and b no longer exists, the new value is "a;c".
      Properties.Settings.Default.RecentFilePaths = String.Join(";", RecentFiles.Select(x => x.FullName));
      Properties.Settings.Default.Save();
    }

    public const string FrontPageActionsPropertyName = "FrontPageActions";
    private ObservableCollection<IFrontPageAction> _frontPageActions = null;

    public ObservableCollection<IFrontPageAction> FrontPageActions
    {
      get
      {
        return _frontPageActions;
      }

      set
      {
        if (_frontPageActions == value)
          return;

        _frontPageActions = value;
        RaisePropertyChanged(FrontPageActionsPropertyName);
      }
    }

    public const string ShouldShowWelcomePropertyName = "ShouldShowWelcome";
    private bool _shouldShowWelcome = true;

    public bool ShouldShowWelcome
    {
      get
      {
        return _shouldShowWelcome;
      }

      set
      {
        if (_shouldShowWelcome == value)
          return;

        _shouldShowWelcome = value;
        RaisePropertyChanged(ShouldShowWelcomePropertyName);
      }
    }

    public const string PanesPropertyName = "Panes";
    private ObservableCollection<FrameworkElement> _panes = null;

    public ObservableCollection<FrameworkElement> Panes
    {
      get
      {
        return _panes;
      }

      set
      {
        if (_panes == value)
          return;

        _panes = value;
        RaisePropertyChanged(PanesPropertyName);
      }
    }

    public const string SelectedPanePropertyName = "SelectedPane";
    private FrameworkElement _selectedPane = null;

    public FrameworkElement SelectedPane
    {
      get
      {
        return _selectedPane;
      }

      set
      {
        if (Equals(_selectedPane, value))
          return;

        _selectedPane = value;
        RaisePropertyChanged(SelectedPanePropertyName);
      }
    }

    public const string IsProjectLoadingPropertyName = "IsProjectLoading";
    private bool _isProjectLoading = false;

    public bool IsProjectLoading
    {
      get
      {
        return _isProjectLoading;
      }

      set
      {
        if (_isProjectLoading == value)
          return;

        _isProjectLoading = value;
        RaisePropertyChanged(IsProjectLoadingPropertyName);
      }
    }

    public const string ProjectLoadingMessagePropertyName = "ProjectLoadingMessage";
    private string _projectLoadingMessage = null;

    public string ProjectLoadingMessage
    {
      get
      {
        return _projectLoadingMessage;
      }

      set
      {
        if (_projectLoadingMessage == value)
          return;

        _projectLoadingMessage = value;
        RaisePropertyChanged(ProjectLoadingMessagePropertyName);
      }
    }

    #endregion Properties

    #region Commands

    private void InitializeCommands()
    {
      OpenFileCommand = new RelayCommand(OpenFileAux, () => true);
      OpenFileDirectCommand = new RelayCommand<FileInfo>(OpenFileDirectCommandAux);
      CloseCommand = new RelayCommand(CloseCommandAux);
      OptionsCommand = new RelayCommand(Options);
      // Throws an outer exception that wraps an inner one, the nested shape that ShowException
      // walks through.
      ThrowExceptionCommand = new RelayCommand(() => { throw new Exception("Outer Exception", new Exception("Inner Exception")); });
    }

    public RelayCommand OpenFileCommand { get; set; }

    private async void OpenFileAux()
    {

      var openFileDialog = new OpenFileDialog
      {
        DefaultExt = ".tdReport",
        Filter = "Top Down Reports (.tdReport)|*.tdReport",
        Multiselect = false
      };

      var result = openFileDialog.ShowDialog();

      // ShowDialog returns a nullable bool, so only an explicit true (the user confirmed) opens
      // the file.
      if (result == true)
        await OpenResultFile(new FileInfo(openFileDialog.FileName));
    }

    public RelayCommand<FileInfo> OpenFileDirectCommand { get; set; }
    
    private async void OpenFileDirectCommandAux(FileInfo fileInfo)
    {
      await OpenResultFile(fileInfo);
    }

    public RelayCommand CloseCommand { get; set; }

    private void CloseCommandAux()
    {
      // Selects the first pane, which after a load is the DesignViewer.
      SelectedPane = Panes.FirstOrDefault();
    }

    public RelayCommand OptionsCommand { get; set; }

    private void Options()
    {
      var dlg = new OptionsDialog();
      dlg.ShowDialog();
    }

    public RelayCommand ThrowExceptionCommand { get; set; }

    #endregion Commands

    #region IO

    internal async Task OpenResultFile(FileInfo fileInfo)
    {
      IsProjectLoading = true;
      ProjectLoadingMessage = "Loading Project...";

      try
      {
        // The provider is opened and queried before the panes are rebuilt, so a failure leaves the
        // previous panes in place.
        var provider = await OpenDataSetProvider(fileInfo);
        var hasFalseDiscoveryEstimates = await HasFalseDiscoveryEstimates(provider);

        // The panes are rebuilt before the message is sent so the new viewers can receive
        // ProjectOpenedMessage.
        InitializeViewers(hasFalseDiscoveryEstimates);

        Messenger.Default.Send(new ProjectOpenedMessage(provider));
        LoadedProjectFileInfo = fileInfo;
      }
      catch (Exception ex)
      {
        MessageBox.Show(
          string.Format("Could not open file: {0}", ex.Message),
          "Error",
          MessageBoxButton.OK,
          MessageBoxImage.Error);

        // Clearing this makes the reference check below fail, so a file that failed to open is not
        // added to the recent list.
        LoadedProjectFileInfo = null;
      }

      // This is a reference comparison. It holds only when the try block reached its last line
      // with this same FileInfo.
      if (LoadedProjectFileInfo == fileInfo)
        AddRecentFile(fileInfo);

      IsProjectLoading = false;
      // The welcome page is hidden even when opening failed.
      ShouldShowWelcome = false;
    }

    private async Task<IReadOnlyDataSetProvider> OpenDataSetProvider(FileInfo fileInfo)
    {
      return await Task.Run(
        () =>
        {
          // A UNC path gets an extra leading "\\": "\\server\share\x.tdReport" becomes
          // "\\\\server\share\x.tdReport". Local paths are passed on unchanged.
          string path = fileInfo.FullName.StartsWith(@"\\") ? @"\\" + fileInfo.FullName :  fileInfo.FullName;
          // Opening runs on a thread-pool thread so the UI stays responsive; progress text from
          // the factory goes to SQLiteMessageHandler.
          var repository = SQLiteResultRepositoryFactory.Open(path, SQLiteMessageHandler);
          return new ResultDataSetProvider(repository);
        });
    }

    private async Task<bool> HasFalseDiscoveryEstimates(IReadOnlyDataSetProvider provider)
    {
      // The check also runs on a worker thread, since it queries the opened repository.
      return await Task.Run(() => provider.HasFalseDiscoveryEstimates());
    }

    #endregion IO

    #region Messenger

    internal void SQLiteMessageHandler(string message)
    {
      // Replaces the "Loading Project..." text with whatever progress message the repository
      // reports while it opens.
      ProjectLoadingMessage = message;
    }

    #endregion Messenger
  }
}
