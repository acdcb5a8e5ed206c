/*
 * A Proteome Discoverer export node that buffers every incoming MSn spectrum and writes them into
 * a single PUF file once the workflow reports that all spectra have been sent. ProcessSpectra
 * appends each batch to the shared _massSpectrumCollection and returns the same batch unchanged
 * for downstream nodes. OnAllSpectraSentAndProcessed then runs WriteFile. WriteFile keeps only
 * spectra with a precursor and centroids, converts each with CreatePufExperiment, and picks an
 * unused path in the study directory using the FileName suffix. It logs that path and writes the
 * file.
 */
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.Utilities;
using TopDown.IO;

namespace TopDown.Thermo.Discoverer
{
    [ProcessingNode("88E0B9B3-04E6-4C93-BACE-903C958FEA8D", Category = "Data Export", DisplayName = "ProSightPC PUF Exporter",
    MainVersion = 1, MinorVersion = 4, Description = "Exports spectra to a Puf file.", Visible = true)]
    [ConnectionPointDataContract("IncomingSpectra", DataTypes.MSnSpectra)]
    [ProcessingNodeAppearance(ImageSmallSource = "ProSightPC_16x16.ico", ImageLargeSource = "ProSightPC_32x32.ico")]
    [LicenseFeature("ProSightPDBase_1_1", ShowIfNotAvailable = true,
        Description = "ProSightPD Base license.")]
    public class PufExporterSpectrumProcessingNode : SpectrumProcessingNode
    {
        #region Public Fields

        /// <summary>
        /// The value becomes the middle part of the exported name, e.g. "PufExport" in
        /// "WF_PufExport_1.puf".
        /// </summary>
        [StringParameter(Category = "1. Output Data",
            DefaultValue = "PufExport", ValueRequired = true, Position = 1,
            DisplayName = "File Name Suffix",
            Description =
                "This text is appended to the default Proteome Discoverer filename.")]
        public StringParameter FileName;

        #endregion Public Fields

        #region Protected Methods

        protected override MassSpectrumCollection ProcessSpectra(MassSpectrumCollection spectra)
        {
            if (spectra.Count > 0)
            {
                _massSpectrumCollection.AddRange(spectra);
            }

            return spectra;
        }

        protected override void OnAllSpectraSentAndProcessed()
        {
            // No file is written when nothing was collected.
            if (_massSpectrumCollection.Count > 0)
            {
                WriteFile(_massSpectrumCollection); // write all spectra at once after all spectra have been collected
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private void WriteFile(IEnumerable<MassSpectrum> spectra)
        {
            var pufWriter = new PufWriter();
            var experiments = new List<PufExperiment>();

            // Spectra without a precursor or peak centroids are skipped, so a file can still be
            // written with no experiments.
            foreach (var spectrum in spectra.Where(x => x.HasPrecursor && x.HasPeakCentroids))
            {
                experiments.Add(spectrum.CreatePufExperiment());
            }

            var workflow = ProcessingServices.CurrentWorkflow.GetWorkflow();
            var exportPath = ProteomeDiscovererUtility.DeterminePufOutputPath(FileName.Value, workflow);

            SendAndLogMessage($"Puf file path: {exportPath})", true);

            pufWriter.WriteExperiments(experiments, exportPath);
        }

        #endregion Private Methods

        /// <summary>
        /// Grows across all ProcessSpectra calls and holds every spectrum in memory until the final
        /// write.
        /// </summary>
        private MassSpectrumCollection _massSpectrumCollection = new MassSpectrumCollection();
    }
}
