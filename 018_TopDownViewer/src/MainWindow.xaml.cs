/*
 * Restores the window's position and size from user settings, creates the main view model once the
 * window has loaded and binds it as the DataContext, forwards dropped files to it, and writes the
 * bounds back to settings when the window closes.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using TopDown.Viewer.ViewModel;
using TopDown.Tools;
using System.IO;
using TopDown.Windows.Framework;
using TopDown.Viewer.Shared;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.Viewers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using TopDown.Viewer.Shared.Messages;
using TopDown.Windows;
using System.Windows.Threading;
using TopDown.Viewer.Shared.Dialogs;

namespace TopDown.Viewer
{
  public partial class MainWindow : Window
  {
    private MainViewModel _viewModel;

    public MainWindow()
    {
      InitializeComponent();

      Top = Properties.Settings.Default.Top;
      Left = Properties.Settings.Default.Left;
      Height = Properties.Settings.Default.Height;
      Width = Properties.Settings.Default.Width;

      // The view model is built in Loaded, not here, so its startup work runs only after the
      // window's visual tree exists.
      Loaded += MainWindow_Loaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      _viewModel = new MainViewModel();
      DataContext = _viewModel;
    }

    private async void DockManagerDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        // Only the first dropped file is opened; any further names in the array are ignored.
        var filenames = e.Data.GetData(DataFormats.FileDrop, true) as string[];

        if (filenames != null && filenames.Length > 0)
          await _viewModel.OpenResultFile(new FileInfo(filenames[ 0 ]));
      }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);

      // These bounds are what the constructor reads back on the next launch.
      Properties.Settings.Default.Top = Top;
      Properties.Settings.Default.Left = Left;
      Properties.Settings.Default.Height = Height;
      Properties.Settings.Default.Width = Width;
      Properties.Settings.Default.Save();
    }
  }
}
