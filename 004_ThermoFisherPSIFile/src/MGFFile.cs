using System;
using System.Globalization;
using System.IO;
using System.Text;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;

namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Writes the MS/MS scans of a RAW file as a Mascot generic format (MGF) peak list file: one
    /// BEGIN IONS ... END IONS block per scan with its title, retention time, precursor m/z,
    /// charge (when the scan's trailer knows it), scan number and "m/z intensity" lines.
    /// </summary>
    public class MGFFile : FileBase
    {
        /// <summary>
        /// Number of the MS instrument in the RAW file
        /// </summary>
        private const int ControllerNumber = 1;

        /// <summary>
        /// Initialises a new instance of the <see cref="MGFFile"/> class
        /// </summary>
        public MGFFile()
        {
        }

        /// <summary>
        /// An event handler for updating the main label
        /// </summary>
        public event UpdateLabelEventHandler UpdateLabelHandler;

        /// <summary>
        /// An event handler for updating the percent of the progress bar
        /// </summary>
        public event UpdateProgressEventHandler UpdateProgressHandler;

        /// <summary>
        /// Writes the MS2 and higher scans of a RAW file to an MGF file. Scans with a centroid
        /// stream give its peaks; the others give the peaks of their segmented scan.
        /// </summary>
        /// <param name="rawFilename">The RAW file to read</param>
        /// <param name="mgfFilename">The MGF file to write; empty gives the RAW file's name with
        /// the extension .mgf</param>
        public void ExportMgfFile(string rawFilename, string mgfFilename)
        {
            if (string.IsNullOrEmpty(mgfFilename))
            {
                mgfFilename = Path.ChangeExtension(rawFilename, ".mgf");
            }

            IRawDataPlus rawFile = RawFileReaderAdapter.FileFactory(rawFilename);
            if (rawFile.IsError || rawFile.InAcquisition)
            {
                this.UpdateStatus("The RAW file has an error condition or is still being acquired", -1);
                rawFile.Dispose();
                return;
            }

            rawFile.SelectInstrument(Device.MS, ControllerNumber);
            int firstScan = rawFile.RunHeader.FirstSpectrum;
            int lastScan = rawFile.RunHeader.LastSpectrum;
            string title = Path.GetFileNameWithoutExtension(rawFilename);

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Writing the MS/MS scans of {0} to the MGF file {1}, please wait...", rawFilename, mgfFilename), 0);

            int written = 0;
            using (StreamWriter writer = new StreamWriter(mgfFilename, false, new UTF8Encoding(false)))
            {
                for (int scanNumber = firstScan; scanNumber <= lastScan; scanNumber++)
                {
                    IScanFilter filter = rawFile.GetFilterForScanNumber(scanNumber);
                    int msOrder = (int)filter.MSOrder;
                    if (msOrder < 2)
                    {
                        continue;
                    }

                    ScanStatistics statistics = rawFile.GetScanStatsForScanNumber(scanNumber);

                    // The precursor of the last stage is the ion this scan broke up
                    double precursorMass = filter.GetMass(msOrder - 2);
                    int charge = this.GetChargeState(rawFile, scanNumber);

                    double[] masses;
                    double[] intensities;
                    CentroidStream centroids = rawFile.GetCentroidStream(scanNumber, false);
                    if (centroids != null && centroids.Length > 0)
                    {
                        masses = centroids.Masses;
                        intensities = centroids.Intensities;
                    }
                    else
                    {
                        SegmentedScan segmentedScan = rawFile.GetSegmentedScanFromScanNumber(scanNumber, statistics);
                        masses = segmentedScan.Positions;
                        intensities = segmentedScan.Intensities;
                    }

                    writer.WriteLine("BEGIN IONS");
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "TITLE={0}.{1}.{1}.{2}", title, scanNumber, charge));
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "RTINSECONDS={0:F4}", statistics.StartTime * 60.0));
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "PEPMASS={0:F6}", precursorMass));
                    if (charge > 0)
                    {
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "CHARGE={0}{1}", charge,
                            filter.Polarity == PolarityType.Negative ? "-" : "+"));
                    }

                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "SCANS={0}", scanNumber));
                    int points = Math.Min(masses.Length, intensities.Length);
                    for (int i = 0; i < points; i++)
                    {
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F6} {1:F4}", masses[i], intensities[i]));
                    }

                    writer.WriteLine("END IONS");
                    writer.WriteLine();
                    written++;

                    this.UpdateStatus("skip", 100 * (scanNumber - firstScan + 1) / (lastScan - firstScan + 1));
                }
            }

            rawFile.Dispose();

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Wrote {0} MS/MS scans to the MGF file", written), 100);
        }

        /// <summary>
        /// Gets the charge state of the precursor from the trailer extra data, or 0 when the
        /// trailer has none.
        /// </summary>
        private int GetChargeState(IRawDataPlus rawFile, int scanNumber)
        {
            LogEntry extraData = rawFile.GetTrailerExtraInformation(scanNumber);
            if (extraData == null)
            {
                return 0;
            }

            for (int i = 0; i < extraData.Length; i++)
            {
                if (extraData.Labels[i] == "Charge State:")
                {
                    return Convert.ToInt32(extraData.Values[i], CultureInfo.InvariantCulture);
                }
            }

            return 0;
        }

        /// <summary>
        /// Sends the status text and progress to the listeners; "skip" sends progress only and a
        /// negative percent sends the text only.
        /// </summary>
        private void UpdateStatus(string message, int percent)
        {
            if (this.UpdateLabelHandler != null && !string.IsNullOrEmpty(message) && message != "skip")
            {
                this.UpdateLabelHandler(this, new LabelEventArgs(message));
            }

            if (this.UpdateProgressHandler != null && percent >= 0)
            {
                this.UpdateProgressHandler(this, new PercentEventArgs(percent));
            }
        }
    }
}
