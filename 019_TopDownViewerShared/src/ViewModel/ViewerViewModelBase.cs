/*
 * Base for viewer view models. It registers for filter-change and project-opened messages, holds
 * the data-set provider taken from the opened project, and offers five fixed FDR cutoffs with 1%
 * selected by default. Setting SelectedFdrCutoff to a new value broadcasts a
 * ViewerFilterChangedMessage. Subclasses override the message handlers, calling the base handler
 * first, so that Provider and the cutoff are up to date before they reload.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using TopDown.Viewer.Shared.Dialogs;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.Viewers;

namespace TopDown.Viewer.Shared.ViewModel
{
	public abstract class ViewerViewModelBase : ViewModelBase
	{
		public const string ProviderPropertyName = "Provider";
		private IReadOnlyDataSetProvider _provider;

		public const string ApplicationNamePropertyName = "ApplicationName";

		public const string FdrCutoffsPropertyName = "FdrCutoffs";
		private ObservableCollection<ValueWrapperViewModel<double>> _fdrCutoffs;

		public const string SelectedFdrCutoffPropertyName = "SelectedFdrCutoff";
		private ValueWrapperViewModel<double> _selectedFdrCutoff;

		protected ViewerViewModelBase(IViewer viewer)
		{
			viewer.Register<ViewerFilterChangedMessage>(this, HandleMessage);
			viewer.Register<ProjectOpenedMessage>(this, HandleMessage);
			InitCommands();

			FdrCutoffs = new ObservableCollection<ValueWrapperViewModel<double>>
			{
				new ValueWrapperViewModel<double>("10% FDR", 0.1),
				new ValueWrapperViewModel<double>("5% FDR", 0.05),
				new ValueWrapperViewModel<double>("1% FDR", 0.01),
				new ValueWrapperViewModel<double>("0.5% FDR", 0.005),
				new ValueWrapperViewModel<double>("0.1% FDR", 0.001),
			};

			// Selecting the default here sends a filter-change message while construction is still
			// in progress.
			SelectedFdrCutoff = FdrCutoffs[2];
		}

		#region Message Handlers

		protected virtual void HandleMessage(ViewerFilterChangedMessage message)
		{
			// The lookup uses exact double equality, so the message must carry one of the five
			// listed values. When the value is already selected, the setter returns without
			// re-broadcasting, which stops a message loop.
			SelectedFdrCutoff = FdrCutoffs.SingleOrDefault(x => x.Value == message.FdrCutoff);
		}

		protected virtual void HandleMessage(ProjectOpenedMessage message)
		{
			Provider = message.DataSetProvider;
		}

		#endregion

		#region Commands

		private void InitCommands()
		{
			OpenAboutWindowCommand = new RelayCommand(OpenAboutWindow);
			OpenLogCommand = new RelayCommand(OpenLogAux);
			DropDownClosedCommand = new RelayCommand(FilterValuesChanged);
		}

		/// <summary>
		/// Gets the command that opens the About window.
		/// </summary>
		public RelayCommand OpenAboutWindowCommand { get; set; }

		private void OpenAboutWindow()
		{
			var window = new AboutDialog
			{
				Owner = Application.Current.MainWindow,
				DataContext = this
			};
			window.ShowDialog();
		}

		/// <summary>
		/// Gets the open log action
		/// </summary>
		public RelayCommand OpenLogCommand { get; set; }

		private void OpenLogAux()
		{
			// Opens the file of the first FileAppender on the log4net root logger with the shell's
			// default handler. It does nothing if there is no such appender or the file does not
			// exist.
			FileAppender fileAppender = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault();
			string filePath = fileAppender?.File;
			if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
			{
				Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
			}
		}

		public RelayCommand DropDownClosedCommand { get; set; }

		/// <summary>
		/// Runs when a filter drop-down closes. It does nothing here and is meant for subclasses to
		/// override.
		/// </summary>
		protected virtual void FilterValuesChanged() { }

		#endregion

		#region Properties

		public IReadOnlyDataSetProvider Provider
		{
			get { return _provider; }
			private set
			{
				if (_provider == value)
				{
					return;
				}

				_provider = value;
				RaisePropertyChanged(ProviderPropertyName);
			}
		}

		public string ApplicationName => "Top Down Viewer™";

		public ObservableCollection<ValueWrapperViewModel<double>> FdrCutoffs
		{
			get { return _fdrCutoffs; }
			private set
			{
				if (_fdrCutoffs == value)
				{
					return;
				}

				_fdrCutoffs = value;
				RaisePropertyChanged(FdrCutoffsPropertyName);
			}
		}

		public ValueWrapperViewModel<double> SelectedFdrCutoff
		{
			get { return _selectedFdrCutoff; }
			set
			{
				if (_selectedFdrCutoff == value)
				{
					return;
				}

				_selectedFdrCutoff = value;
				RaisePropertyChanged(SelectedFdrCutoffPropertyName);

				// Every viewer model listening for this message gets the new cutoff, including
				// this one through the handler above.
				Messenger.Default.Send(new ViewerFilterChangedMessage
				{
					FdrCutoff = value.Value
				});
			}
		}

		#endregion
	}
}
