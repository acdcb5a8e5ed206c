using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using TopDown.Proteomics;
using TopDown.Viewer.Shared.Dialogs;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.HitHandlers
{
    /// <summary>
    /// Shows the spectra of a hit with the proteoform's theoretical isotope distributions over them,
    /// in a window of its own for each hit.
    /// </summary>
    public class HitValidatorHitHandler : IHitHandler
    {
        public string Title => "View Spectra";

        public string Description => "Show the spectra of the hit with the theoretical isotope distributions of the proteoform.";

        public ImageSource ImageSource => null;

        public void HandleHit(IReadOnlyDataSetProvider dataSetProvider, IChemicalProteoform proteoform, int hitId)
        {
            var window = new HitValidator
            {
                Owner = Application.Current.MainWindow,
                DataContext = new HitValidatorViewModel(new DefaultMessageHandler(), dataSetProvider, new HitContextChangedMessage(proteoform, hitId))
            };
            // The view model's registrations end with its window.
            window.Closed += (s, a) => Messenger.Default.Unregister(window.DataContext);
            window.Show();
        }
    }
}
