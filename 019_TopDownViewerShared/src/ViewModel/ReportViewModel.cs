/*
 * Offers the viewer a list of reports and runs the one a command passes in. When a project opens,
 * the list is rebuilt around that project's data set provider and replaces any earlier list.
 * Running a report uses the currently selected FDR cutoff and then opens the produced file with
 * the shell's default program.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using TopDown.Viewer.Shared.Viewers;
using System.Collections.ObjectModel;
using TopDown.Viewer.Shared.Reports;
using TopDown.Viewer.Shared.Messages;
using System.Diagnostics;
using System.IO;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class ReportViewModel: ViewerViewModelBase
    {
        public ReportViewModel(IViewer viewer) : base(viewer)
        {
            if (IsInDesignMode)
            {
                LoadDesignTimeData();
            }
            // The command is created in design mode as well, so bindings always find it.
            RunReportCommand = new RelayCommand<IReport>(RunReportAux);

        }

        private void LoadDesignTimeData()
        {

        }
        /// <summary>
        /// Calls the base handler first and then builds a fresh collection, so reports built for an
        /// earlier project are dropped.
        /// </summary>
        protected override void HandleMessage(ProjectOpenedMessage message)
        {
            base.HandleMessage(message);
            Reports = new ObservableCollection<IReport>
            {
                new ProteoformReport(message.DataSetProvider),
                new EntriesByDataFileReport(message.DataSetProvider),
                new ProteoformsByDataFileReport(message.DataSetProvider)
 
            };
        }


        /// <summary>
        /// The <see cref="Reports" /> property's name.
        /// </summary>
        public const string ReportsPropertyName = "Reports";

        private ObservableCollection<IReport> _reports;

        /// <summary>
        /// Sets and gets the Reports property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<IReport> Reports
        {
            get
            {
                return _reports;
            }

            set
            {
                if (_reports == value)
                {
                    return;
                }

                _reports = value;
                RaisePropertyChanged(ReportsPropertyName);
            }
        }

        public RelayCommand<IReport> RunReportCommand { get; set; }
        /// <summary>
        /// Only a path that exists is opened; a report whose path is missing ends silently.
        /// UseShellExecute hands the file to the program associated with its type.
        /// </summary>
        private void RunReportAux(IReport report)
        {
            string path = report.Run(SelectedFdrCutoff.Value);
            if (File.Exists(path))
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
        }

    }
}
