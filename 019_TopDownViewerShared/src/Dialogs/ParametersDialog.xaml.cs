/*
 * Window that lists a result file's search parameters. The factory fills a new view model with the
 * provider's parameters in groups before the window is shown.
 */
using System.Windows;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Dialogs
{
    public partial class ParametersDialog : Window
    {
        public ParametersDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A dialog listing the search parameters stored in the result file, grouped.
        /// </summary>
        public static ParametersDialog CreateFromRepositoryFactory(IReadOnlyDataSetProvider provider)
        {
            var viewModel = new ParametersDialogViewModel();
            viewModel.GenerateGroups(provider.GetResultParameters());
            // Making the main window the owner keeps this window above it and closes it along with
            // it.
            return new ParametersDialog { DataContext = viewModel, Owner = Application.Current.MainWindow };
        }
    }
}
