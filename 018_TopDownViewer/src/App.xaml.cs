using System;
using System.Windows;
using TopDown.Database;
using GalaSoft.MvvmLight.Threading;

namespace TopDown.Viewer
{
  public partial class App : Application
  {
    /// <summary>
    /// Key under which the startup file path is stored in Application.Properties; MainViewModel
    /// reads the same key once initialization runs.
    /// </summary>
    public const string StartupFilenamePropertyName = "StartupFilename";

    #region Construction and Initialization

    static App()
    {
      // This initializes MvvmLight's DispatcherHelper on the UI thread.

      DispatcherHelper.Initialize();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      HandleStartupFile(e.Args);
    }

    private void HandleStartupFile(string[] args)
    {
      // A command-line argument wins over activation data, and only the first argument is used.
      if (args.Length > 0)
      {
        Properties[ StartupFilenamePropertyName ] = args[ 0 ];
        return;
      }

      // With no arguments, activation data may carry the file as a URI; LocalPath turns it into a
      // file system path. On .NET the ClickOnce launcher hands ActivationData[0] on as this variable.
      var activationData = Environment.GetEnvironmentVariable("ClickOnce_ActivationData_0");
      if (!string.IsNullOrEmpty(activationData))
      {
        var uri = new Uri(activationData);
        var filename =  uri.LocalPath;
        Properties[ StartupFilenamePropertyName ] = filename;
      }
    }

    #endregion Construction and Initialization
  }
}
