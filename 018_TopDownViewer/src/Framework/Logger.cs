using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace TopDown.Windows.Framework
{
  /// <summary>
  /// Writes the program's log (a file under the user's local application data, on the root logger,
  /// where the viewer pages' "open log" command finds it) and routes every unhandled exception to it
  /// and to a handler of the caller's.
  /// </summary>
  public static class Logger
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(Logger));

    public static string LogFilePath
    {
      get
      {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TopDown Viewer", "TopDownViewer.log");
      }
    }

    public static void RegisterGlobalExceptionHandlers(Action<Exception> handler)
    {
      if (!LogManager.GetRepository().Configured)
      {
        var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
        layout.ActivateOptions();
        var appender = new FileAppender { File = LogFilePath, AppendToFile = true, Layout = layout };
        appender.ActivateOptions();
        BasicConfigurator.Configure(appender);
      }

      // Exceptions on the UI thread are logged and shown, and the program goes on.
      if (Application.Current != null)
      {
        Application.Current.DispatcherUnhandledException += (sender, args) =>
        {
          Log.Error("Unhandled exception on the UI thread", args.Exception);
          handler(args.Exception);
          args.Handled = true;
        };
      }

      // Exceptions on other threads end the process; they are logged and shown first.
      AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
      {
        var exception = args.ExceptionObject as Exception;
        Log.Fatal("Unhandled exception", exception);
        handler(exception);
      };

      TaskScheduler.UnobservedTaskException += (sender, args) =>
      {
        Log.Error("Unobserved task exception", args.Exception);
        handler(args.Exception);
        args.SetObserved();
      };
    }
  }
}
