using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TopDown;
using TopDown.Annotator.Shared;
using TopDown.Annotator.Shared.ViewModels;

namespace AnnotatorExample
{
    /// <summary>
    /// Opens a window with the annotator control showing the isoforms of the protein database
    /// named on the command line (.fasta, .xml, .fastp, .psdb or .mzid).
    /// Usage: AnnotatorExample database-file
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: AnnotatorExample <database file (.fasta, .xml, .fastp, .psdb, .mzid)>");
                return 2;
            }

            ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var isoforms = AnnotatorUtility.GenerateIsoformViewModelsInputFile(args[0], provider, null, true).GetAwaiter().GetResult();

            var control = new TDAnnotatorUserControl
            {
                InformationProvider = provider,
                IsoformViewModels = new ObservableCollection<IsoformViewModel>(isoforms),
                SelectedIsoformViewModel = isoforms.FirstOrDefault()
            };

            var window = new Window { Title = "Annotator: " + args[0], Width = 1200, Height = 800, Content = control };
            return new Application().Run(window);
        }
    }
}
