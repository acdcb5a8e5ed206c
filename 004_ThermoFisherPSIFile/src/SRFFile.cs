using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ThermoFisher.UnifiedSearchFile;

namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Converts unified search result (SRF) files: SRF to and from mzML, SRF to and from DTA/OUT
    /// files, copies of an SRF file and its stored search parameters. Each SRF entry holds a
    /// peak list (DTA) and, after a search, its result (OUT).
    /// </summary>
    public class SRFFile : FileBase
    {
        /// <summary>
        /// The name given to the parameters file when the SRF file names none
        /// </summary>
        private const string DefaultParamsFilename = "sequest.params";

        /// <summary>
        /// Initialises a new instance of the <see cref="SRFFile"/> class
        /// </summary>
        public SRFFile()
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
        /// Copies an SRF file. The data type chooses what the copy carries: only the peak lists
        /// (DtaSrfData), only the search results (OutSrfData) or both (AllSrfData). The header and
        /// the stored parameters are copied too.
        /// </summary>
        /// <param name="srfFilename">The SRF file to copy</param>
        /// <param name="copiedSrfFilename">The new SRF file</param>
        /// <param name="dataType">The records to copy</param>
        public void CopyFile(string srfFilename, string copiedSrfFilename, SRFDataTypes dataType)
        {
            UnifiedFile source = this.OpenSrfFile(srfFilename);
            if (source == null)
            {
                return;
            }

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Copying the SRF file {0} to {1}, please wait...", srfFilename, copiedSrfFilename), 0);

            int entries = source.Header.Entries;
            List<Dta> dtaList = new List<Dta>();
            List<Out> outList = new List<Out>();
            for (int i = 0; i < entries; i++)
            {
                dtaList.Add(dataType != SRFDataTypes.OutSrfData ? source.ReadDta(i) : null);
                outList.Add(dataType != SRFDataTypes.DtaSrfData ? source.ReadOut(i) : null);
            }

            source.ReadParameters();
            List<string> parameters = source.ParamsFile;
            SRFHeader header = source.Header;
            source.FileClose();

            UnifiedFile target = new UnifiedFile(copiedSrfFilename, SRFFileMode.WriteFileMode);
            // The copy keeps the search settings of the source header; the positions are its own
            header.FilePosIndex = 0;
            header.FilePosSequestParams = 0;
            header.NumberOfParamsLines = 0;
            header.FilePosDtaLog = 0;
            header.FilePosOtherLog = 0;
            header.FilePosSequestLog = 0;
            header.Version = target.Version;
            target.Header = header;

            this.WriteEntries(target, dtaList, outList);

            target.ParamsFile = parameters;
            this.WriteParameters(target);

            target.WriteFileHeader(entries);
            target.FileClose();

            this.UpdateStatus("The SRF file has been copied!", 999);
        }

        /// <summary>
        /// Writes each entry of an SRF file as a DTA file and, where the entry has a search
        /// result, an OUT file, named "base.firstScan.lastScan.charge.dta/.out".
        /// </summary>
        /// <param name="srfFilename">The SRF file to read</param>
        /// <param name="dtaFolder">The folder to write into (made when missing)</param>
        public void ExportDTAandOUTFiles(string srfFilename, string dtaFolder)
        {
            UnifiedFile source = this.OpenSrfFile(srfFilename);
            if (source == null)
            {
                return;
            }

            Directory.CreateDirectory(dtaFolder);

            int entries = source.Header.Entries;
            for (int i = 0; i < entries; i++)
            {
                Dta dta = source.ReadDta(i);
                if (dta != null)
                {
                    dta.SaveDtaFile(Path.Combine(dtaFolder, dta.Filename(source.Header)));
                }

                Out outData = source.ReadOut(i);
                if (outData != null)
                {
                    outData.SaveOutFile(source.Header, Path.Combine(dtaFolder, outData.Filename(source.Header)));
                }

                this.UpdateStatus("skip", 100 * (i + 1) / entries);
            }

            source.FileClose();
            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Wrote the {0} entries of the SRF file to {1}", entries, dtaFolder), -1);
        }

        /// <summary>
        /// Writes the peak lists of an SRF file as the MS/MS spectra of an mzML file.
        /// </summary>
        /// <param name="srfFilename">The SRF file to read</param>
        /// <param name="psiFilename">The mzML file to write</param>
        /// <param name="formatType">The XML format; mzML is the only one written</param>
        public void ExportPsiFile(string srfFilename, string psiFilename, XMLFormatTypes formatType)
        {
            UnifiedFile source = this.OpenSrfFile(srfFilename);
            if (source == null)
            {
                return;
            }

            List<Dta> spectra = new List<Dta>();
            for (int i = 0; i < source.Header.Entries; i++)
            {
                Dta dta = source.ReadDta(i);
                if (dta != null)
                {
                    spectra.Add(dta);
                }
            }

            source.FileClose();

            string fullName = Path.GetFullPath(srfFilename);
            this.CreateDtaFile().WritemzML(psiFilename, spectra, Path.GetFileName(fullName), Path.GetDirectoryName(fullName),
                "MS:1000742", "Bioworks SRF format");
        }

        /// <summary>
        /// Makes an SRF file from the DTA files of a folder and the OUT files beside them: each
        /// DTA file gives one entry, with the search result of the OUT file of the same name when
        /// there is one.
        /// </summary>
        /// <param name="dtaFolder">The folder holding the DTA and OUT files</param>
        /// <param name="srfFilename">The SRF file to write</param>
        public void ImportDTAandOUTFiles(string dtaFolder, string srfFilename)
        {
            if (!Directory.Exists(dtaFolder))
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The DTA/OUT folder {0} couldn't be found", dtaFolder), -1);
                return;
            }

            string[] files = Directory.GetFiles(dtaFolder, "*.dta");
            Array.Sort(files, StringComparer.Ordinal);
            if (files.Length == 0)
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The folder {0} has no DTA files", dtaFolder), -1);
                return;
            }

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Converting {0} DTA/OUT files to the SRF file {1}, please wait...", files.Length, srfFilename), 0);

            List<Dta> dtaList = new List<Dta>();
            List<Out> outList = new List<Out>();
            foreach (string file in files)
            {
                Dta dta = new Dta(5);
                if (!dta.ReadDtaFile(file))
                {
                    this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The DTA file {0} has no peaks and was skipped", file), -1);
                    continue;
                }

                dta.Charge = dta.Header.Charge;
                dtaList.Add(dta);

                Out outData = null;
                string outFile = Path.ChangeExtension(file, ".out");
                if (File.Exists(outFile))
                {
                    outData = new Out(5);
                    if (!outData.ReadOutFile(outFile))
                    {
                        outData = null;
                    }
                }

                outList.Add(outData);
            }

            UnifiedFile target = new UnifiedFile(srfFilename, SRFFileMode.WriteFileMode);
            this.FillHeader(target.Header, Path.GetFileName(files[0]).Split('.')[0], dtaList);
            this.WriteEntries(target, dtaList, outList);
            target.WriteFileHeader(dtaList.Count);
            target.FileClose();

            this.UpdateStatus("Finished writing the SRF file", 100);
        }

        /// <summary>
        /// Makes an SRF file from the MS/MS spectra of an mzML file: one peak list entry for each
        /// spectrum and charge, without search results.
        /// </summary>
        /// <param name="srfFilename">The SRF file to write</param>
        /// <param name="psiFilename">The mzML file to read</param>
        /// <param name="formatType">The XML format; mzML is the only one read</param>
        public void ImportmzML(string srfFilename, string psiFilename, XMLFormatTypes formatType)
        {
            List<Dta> spectra = this.CreateDtaFile().ReadmzML(psiFilename);
            if (spectra == null)
            {
                return;
            }

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "Writing {0} peak lists to the SRF file {1}, please wait...", spectra.Count, srfFilename), -1);

            UnifiedFile target = new UnifiedFile(srfFilename, SRFFileMode.WriteFileMode);
            this.FillHeader(target.Header, Path.GetFileName(psiFilename), spectra);
            this.WriteEntries(target, spectra, new List<Out>());
            target.WriteFileHeader(spectra.Count);
            target.FileClose();

            this.UpdateStatus("Finished writing the SRF file", 100);
        }

        /// <summary>
        /// Writes the search parameters stored in an SRF file to a text file in the SRF file's
        /// folder, named as the header's parameters file (sequest.params when it names none).
        /// </summary>
        /// <param name="srfFilename">The SRF file to read</param>
        public void WriteParamsFile(string srfFilename)
        {
            UnifiedFile source = this.OpenSrfFile(srfFilename);
            if (source == null)
            {
                return;
            }

            if (!source.ReadParameters())
            {
                source.FileClose();
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The SRF file {0} holds no search parameters", srfFilename), -1);
                return;
            }

            string name = Path.GetFileName(new string(source.Header.ParamsFile).Trim('\0').Replace('\\', '/'));
            if (string.IsNullOrEmpty(name))
            {
                name = DefaultParamsFilename;
            }

            string paramsFilename = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(srfFilename)), name);
            source.WriteParams(paramsFilename);
            source.FileClose();

            this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The search parameters were written to {0}", paramsFilename), -1);
        }

        /// <summary>
        /// Makes the DTA converter used for mzML, with this file's contact details and its status
        /// passed on to this file's listeners.
        /// </summary>
        private DTAFile CreateDtaFile()
        {
            DTAFile dtaFile = new DTAFile
            {
                Address = this.Address,
                EMail = this.EMail,
                LSId = this.LSId,
                Organization = this.Organization,
                Sample = this.Sample,
                Url = this.Url,
                UserName = this.UserName
            };
            dtaFile.UpdateLabelHandler += (source, e) => this.UpdateStatus(e._text, -1);
            dtaFile.UpdateProgressHandler += (source, e) => this.UpdateStatus("skip", e._percent);
            return dtaFile;
        }

        /// <summary>
        /// Sets the header of a new SRF file: the analysed file, the operator, the e-mail and the
        /// scan range of the entries.
        /// </summary>
        private void FillHeader(SRFHeader header, string analysisFile, List<Dta> spectra)
        {
            CopyText(analysisFile, header.AnalysisFile);
            CopyText(this.UserName, header.Operator);
            CopyText(this.EMail, header.Email);
            if (spectra.Count > 0)
            {
                header.FirstScan = spectra.Min(d => d.ScanNumber1);
                header.LastScan = spectra.Max(d => d.ScanNumber2);
            }
        }

        /// <summary>
        /// Opens an SRF file for reading; reports and returns null when it is missing or not an
        /// SRF file of a known version.
        /// </summary>
        private UnifiedFile OpenSrfFile(string srfFilename)
        {
            if (!File.Exists(srfFilename))
            {
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The specified file {0} couldn't be found", srfFilename), -1);
                return null;
            }

            UnifiedFile file;
            try
            {
                file = new UnifiedFile(srfFilename, SRFFileMode.ReadFileMode);
            }
            catch (IOException)
            {
                // A file shorter than the version, CRC and header ends the read early
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The file {0} is not a readable SRF file", srfFilename), -1);
                return null;
            }

            if (file.Version < 1 || file.FileIndex.Count < file.Header.Entries)
            {
                file.FileClose();
                this.UpdateStatus(string.Format(CultureInfo.CurrentCulture, "The file {0} is not a readable SRF file", srfFilename), -1);
                return null;
            }

            return file;
        }

        /// <summary>
        /// Writes the entries to a new SRF file: the peak list, then the search result when there
        /// is one. A null in either list leaves that part of the entry out.
        /// </summary>
        private void WriteEntries(UnifiedFile target, List<Dta> dtaList, List<Out> outList)
        {
            int entries = Math.Max(dtaList.Count, outList.Count);
            target.NumberOfEntries(entries);
            for (int i = 0; i < entries; i++)
            {
                Dta dta = i < dtaList.Count ? dtaList[i] : null;
                Out outData = i < outList.Count ? outList[i] : null;

                if (dta != null)
                {
                    dta.Header.Peaks = dta.Peaks.Count;
                    target.WriteDta(i, dta.ScanNumber1, dta.ScanNumber2, dta.Header, dta.Peaks);
                }

                if (outData != null)
                {
                    // Text read from an OUT file is as long as the text; the records store it
                    // at fixed widths
                    PeptideEntry blankPeptide = new PeptideEntry();
                    foreach (PeptideEntry peptide in outData.PeptideList)
                    {
                        peptide.Sequence = FixedWidth(peptide.Sequence, blankPeptide.Sequence.Length);
                        peptide.Description = FixedWidth(peptide.Description, blankPeptide.Description.Length);
                    }

                    ProteinEntry blankProtein = new ProteinEntry();
                    foreach (ProteinEntry protein in outData.ProteinList)
                    {
                        protein.Description = FixedWidth(protein.Description, blankProtein.Description.Length);
                    }

                    // The record counts are taken from the lists actually written
                    outData.Header.Peptides = (short)outData.PeptideList.Count;
                    outData.Header.Duplicates = (short)outData.ProteinList.Count;
                    target.WriteOut(i, outData.Header, outData.PeptideList, outData.ProteinList);

                    // The index also identifies a result that has no peak list beside it
                    if (dta == null)
                    {
                        target.FileIndex[i].Charge = outData.Charge;
                        target.FileIndex[i].ScanNum1 = outData.ScanNumber1;
                        target.FileIndex[i].ScanNum2 = outData.ScanNumber2;
                    }
                }

                this.UpdateStatus("skip", 100 * (i + 1) / entries);
            }
        }

        /// <summary>
        /// Appends the parameter lines, if any, and records how many there are.
        /// </summary>
        private void WriteParameters(UnifiedFile target)
        {
            if (target.ParamsFile != null && target.ParamsFile.Count > 0)
            {
                target.WriteParams();
                target.Header.NumberOfParamsLines = target.ParamsFile.Count;
            }
        }

        /// <summary>
        /// Returns the text in an array of the given width: cut when longer, padded with NUL
        /// characters when shorter.
        /// </summary>
        private static char[] FixedWidth(char[] text, int width)
        {
            char[] field = new char[width];
            Array.Copy(text, field, Math.Min(text.Length, width));
            return field;
        }

        /// <summary>
        /// Copies text into a fixed-width header field, cut to the field's width.
        /// </summary>
        private static void CopyText(string text, char[] field)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Array.Copy(text.ToCharArray(), field, Math.Min(text.Length, field.Length));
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
