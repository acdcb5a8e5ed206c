/*
 * Provides commands that act on a proteoform row passed in as the command parameter. They copy the
 * row's sequence to the clipboard, write an SVG diagram of it to a file the user picks, or open a
 * spectra window for it. The SVG export and the spectra window both read from the data set
 * provider given to the constructor. A field keeps at most one spectra window alive at a time and
 * is cleared when that window closes. The selected row and the false-discovery flag are plain
 * bindable properties that raise change notifications.
 */
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using TopDown.Deconvolution;
using TopDown.Diagrams;
using TopDown.FragmentMap.ViewModels;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Tools;
using TopDown.Viewer.Shared.Controls;
using TopDown.Viewer.Shared.Dialogs;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;
using MessageBox = System.Windows.MessageBox;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class HitExplorerViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the single spectra window, or null when none has been created or the last one was
        /// closed. ViewSpectraAux both reads and sets it.
        /// </summary>
        private HitValidator _dialog;
        /// <summary>
        /// When hasFalseDiscoveryEstimates is omitted it is true. The command properties have
        /// private setters and are assigned only in InitCommands, which is called here.
        /// </summary>
        public HitExplorerViewModel(IReadOnlyDataSetProvider currentProvider, bool hasFalseDiscoveryEstimates = true)
        {
            CurrentProvider = currentProvider;
            HasFalseDiscoveryEstimates = hasFalseDiscoveryEstimates;
            InitCommands();
        }
        public IReadOnlyDataSetProvider CurrentProvider { get; }
        private void InitCommands()
        {
            CopyToClipBoardCommand = new RelayCommand<ProteoformInfoViewModel>(CopyToClipBoardAux);
            ExportSvgCommand = new RelayCommand<ProteoformInfoViewModel>(ExportSvgAux);
            ViewSpectraCommand = new RelayCommand<ProteoformInfoViewModel>(ViewSpectraAux);
        }

        public RelayCommand<ProteoformInfoViewModel> CopyToClipBoardCommand { get; private set; }

        private void CopyToClipBoardAux(ProteoformInfoViewModel proteoform)
        {
            // A null row does nothing, so the command can run with no selection.
            if (proteoform == null)
                return;
            var text = proteoform.ResultInfo.Sequence;
            // Only the sequence string goes to the clipboard, as plain text.
            Clipboard.SetData(DataFormats.Text, text);
        }

        public RelayCommand<ProteoformInfoViewModel> ExportSvgCommand { get; private set; }

        private void ExportSvgAux(ProteoformInfoViewModel proteoform)
        {
            if (proteoform == null)
                return;
            var saveFileDialog = new SaveFileDialog {Filter = "Scalable Vector Graphic|*.svg"};
            // Cancelling the dialog returns false or null, and then nothing is written.
            if (saveFileDialog.ShowDialog() != true)
                return;
            // File.Create truncates an existing file with that name. Disposing the writer at the
            // end of the using block flushes the text and closes the file.
            using (var writer = new StreamWriter(File.Create(saveFileDialog.FileName)))
            {
                var svgGenerator = new ProteoformSvgGenerator();
                // The diagram marks the theoretical fragments that matched, taken from the row's
                // sequence display info, and is built with the provider's core information.
                writer.Write(svgGenerator.GetSvg(proteoform,
                    25,
                    proteoform.SequenceDisplayInfo.Matches.Select(x => x.MatchingTheoreticalFragment),
                    CurrentProvider.CoreInformationProvider));
            }
        }
        public RelayCommand<ProteoformInfoViewModel> ViewSpectraCommand { get; private set; }

        /// <summary>
        /// The guard tests the parameter, from which the dialog is built, so a null parameter
        /// is ignored.
        /// </summary>
        private void ViewSpectraAux(ProteoformInfoViewModel proteoform)
        {
            if (proteoform == null)
                return;

            // The proteoform passed here seeds the view model only when the window is first
            // created. If a window is already open, it is just shown and focused.
            if (_dialog == null)
            {
                _dialog = new HitValidator
                {
                    DataContext = new HitValidatorViewModel(new DefaultMessageHandler(),
                        CurrentProvider,
                        new HitContextChangedMessage(proteoform, proteoform.ResultInfo.HitId))
                };
                // On close, this removes any registrations the view model holds with the MVVM
                // Light default messenger and clears the field, so the next call builds a fresh
                // window and view model.
                _dialog.Closed += (s, a) =>
                {
                    Messenger.Default.Unregister(_dialog.DataContext);
                    _dialog = null;
                };
            }
            // Show is skipped for a window that is already visible. Focus then brings the window
            // forward in both cases.
            if (!_dialog.IsVisible)
                _dialog.Show();
            _dialog.Focus();
        }
        #region SelectedProteoformResult

        /// <summary>
        /// The <see cref="SelectedProteoformResult" /> property's name.
        /// </summary>
        public const string SelectedProteoformResultPropertyName = "SelectedProteoformResult";

        /// <summary>
        /// This is null until a row is selected. Assigning the same instance again raises no change
        /// event.
        /// </summary>
        private ProteoformInfoViewModel _selectedProteoformResult;

        /// <summary>
        /// Sets and gets the SelectedProteoformResult property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProteoformInfoViewModel SelectedProteoformResult
        {
            get
            {
                return _selectedProteoformResult;
            }

            set
            {
                if (_selectedProteoformResult == value)
                {
                    return;
                }
                _selectedProteoformResult = value;
                RaisePropertyChanged(SelectedProteoformResultPropertyName);
            }
        }

        #endregion
        #region HasFalseDiscoveryEstimates

        /// <summary>
        /// The <see cref="HasFalseDiscoveryEstimates" /> property's name.
        /// </summary>
        public const string HasFalseDiscoveryEstimatesPropertyName = "HasFalseDiscoveryEstimates";

        private bool _hasFalseDiscoveryEstimates;

        /// <summary>
        /// Sets and gets the HasFalseDiscoveryEstimates property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool HasFalseDiscoveryEstimates
        {
            get
            {
                return _hasFalseDiscoveryEstimates;
            }

            set
            {
                if (_hasFalseDiscoveryEstimates == value)
                {
                    return;
                }
                _hasFalseDiscoveryEstimates = value;
                RaisePropertyChanged(HasFalseDiscoveryEstimatesPropertyName);
            }
        }

        #endregion
    }
}
