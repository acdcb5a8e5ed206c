using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.PSIFile;

namespace ThermoFisher.CreatePSIFile
{
    /// <summary>
    /// The parameters dialog.
    /// </summary>
    public partial class ParametersDialog : Form
    {
        #region Fields

        /// <summary>
        /// The version of this application.
        /// </summary>
        private readonly string _fileVersion;

        /// <summary>
        /// The data folder for the file dialogs.
        /// </summary>
        private string _dataFolder = string.Empty;

        /// <summary>
        /// The first scan.
        /// </summary>
        private int _firstScan = 1;

        /// <summary>
        /// The last scan.
        /// </summary>
        private int _lastScan = 1;

        /// <summary>
        /// The list of files to convert.
        /// </summary>
        private List<ConvertFile> _listFilesToConvert = new List<ConvertFile>();

        /// <summary>
        /// The instrument/device "channel" list.
        /// </summary>
        private List<InstrumentInfo> _listOfInstruments = new List<InstrumentInfo>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersDialog"/> class. 
        ///     The default constructor.
        /// </summary>
        public ParametersDialog()
        {
            this.ChromatogramType = ChromatogramTypes.NoChromatogram;
            this.ConversionType = ConversionTypes.NoConversionType;
            this.ExportScanType = ExportScanTypes.AllScans;
            this.SpectralDataType = SpectralDataTypes.MsSpectralData;
            this.XmlFormatType = XMLFormatTypes.NoFormat;

            this.InputFile = string.Empty;
            this.OutputFile = string.Empty;
            this.ContactAddress = string.Empty;
            this.ContactEmail = string.Empty;
            this.ContactName = string.Empty;
            this.ContactOrganization = string.Empty;
            this.ContactUrl = string.Empty;
            this.Sample = string.Empty;

            this._fileVersion = typeof(ParametersDialog).Assembly.GetName().Version.ToString();

            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the chromatogram type.
        /// </summary>
        public ChromatogramTypes ChromatogramType { private get; set; }

        /// <summary>
        /// Gets or sets the contact address.
        /// </summary>
        public string ContactAddress { private get; set; }

        /// <summary>
        /// Gets or sets the contact email.
        /// </summary>
        public string ContactEmail { private get; set; }

        /// <summary>
        /// Gets or sets the contact name.
        /// </summary>
        public string ContactName { private get; set; }

        /// <summary>
        /// Gets or sets the contact organization.
        /// </summary>
        public string ContactOrganization { private get; set; }

        /// <summary>
        /// Gets or sets the contact url.
        /// </summary>
        public string ContactUrl { private get; set; }

        /// <summary>
        /// Gets or sets the conversion type.
        /// </summary>
        public ConversionTypes ConversionType { private get; set; }

        /// <summary>
        /// Gets or sets the export scan type.
        /// </summary>
        public ExportScanTypes ExportScanType { private get; set; }

        /// <summary>
        /// Gets or sets the input filename.
        /// </summary>
        public string InputFile { private get; set; }

        /// <summary>
        /// Gets or sets the output filename.
        /// </summary>
        public string OutputFile { private get; set; }

        /// <summary>
        /// Gets or sets the sample.
        /// </summary>
        public string Sample { private get; set; }

        /// <summary>
        /// Gets or sets the type such as PDA or UV.
        /// </summary>
        public SpectralDataTypes SpectralDataType { private get; set; }

        /// <summary>
        /// Gets or sets the format type such as DTA/mzXML/mzML.
        /// </summary>
        public XMLFormatTypes XmlFormatType { private get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the check change on the chromatogram.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The Event args.
        /// </param>
        private void ChromatogramCheckedChanged(object sender, EventArgs e)
        {
            if (this.checkboxChromatogram.Checked)
            {
                this.buttonTIC.Enabled = true;
                this.buttonBasePeak.Enabled = true;
            }
            else
            {
                this.buttonTIC.Enabled = false;
                this.buttonBasePeak.Enabled = false;
            }
        }

        /// <summary>
        /// Handles the add button click event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void ClickAddButton(object sender, EventArgs e)
        {
            var chromatogramType = ChromatogramTypes.NoChromatogram;
            var conversionType = ConversionTypes.NoConversionType;
            var exportScanType = ExportScanTypes.AllScans;
            var spectralDataType = SpectralDataTypes.MsSpectralData;
            var format = XMLFormatTypes.NoFormat;

            var dtaFolder = string.Empty;
            var customer = string.Empty;
            var outputFile = string.Empty;
            var rawFile = string.Empty;
            var rawFolder = string.Empty;
            var srfFile = string.Empty;
            var xmlFile = string.Empty;
            var serialNumber = string.Empty;

            var firstScan = 0;
            var lastScan = 0;
            var resetCustomer = false;
            var profile = false;

            this.InputFile = this.textInputFile.Text;
            this.OutputFile = this.textOutputFile.Text;
            customer = this.nameTextBox.Text;
            serialNumber = this.serialNumberTextBox.Text;

            // Get the selected item.
            var sType = this.actionsComboBox.SelectedItem.ToString();
            // SelectedItem is null when nothing has been picked, and ToString on it throws before
            // this check runs. The empty-string test only catches the blank first entry in the
            // list.
            if (string.IsNullOrEmpty(sType))
            {
                MessageBox.Show(@"No conversion type has been selected!");
                return;
            }

            // Does the output file already exist?
            if ((!string.IsNullOrEmpty(this.OutputFile)) && File.Exists(this.OutputFile))
            {
                // Ask for confirmation on deleting the output file.
                var dialogResult = MessageBox.Show(
                    @"The selected output file already exists, do you want to delete it?",
                    string.Empty,
                    MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    // The file is deleted as soon as the user says Yes, before the conversion type
                    // or the inputs are checked, so a later validation failure still leaves the
                    // old output file gone.
                    File.Delete(this.OutputFile);
                }
            }

            // Map the conversion type.
            switch (sType)
            {
                // DTA(s) to SRF is not automated.
                case "DTA(s) to SRF":
                    // This choice leaves conversionType Undefined, so the check after the switch
                    // rejects it with the "no conversion type" message.
                    break;

                case "DTA(s) to mzML":
                    conversionType = ConversionTypes.DtaToMzmlConversion;
                    format = XMLFormatTypes.mzMLFormat;
                    dtaFolder = this.InputFile;
                    xmlFile = this.OutputFile;
                    break;

                case "RAW files folder to mzML":
                    conversionType = ConversionTypes.RawFolderToMzmlConversion;
                    rawFolder = this.InputFile;
                    if (this.checkboxChromatogram.Checked)
                    {
                        // Determine the chromatogram type.
                        chromatogramType = this.buttonBasePeak.Checked
                                               ? ChromatogramTypes.BasePeakChromatogram
                                               : ChromatogramTypes.TicChromatogram;
                    }

                    break;

                case "RAW to MGF":
                    conversionType = ConversionTypes.RawToMgfConversion;
                    rawFile = this.InputFile;
                    outputFile = this.OutputFile;
                    break;

                case "RAW to mzML":
                    conversionType = ConversionTypes.RawToMzmlConversion;
                    format = XMLFormatTypes.mzMLFormat;

                    // Check for the scan type.
                    if (this.buttonAllScans.Checked)
                    {
                        exportScanType = ExportScanTypes.AllScans;
                    }
                    else if (this.buttonMSScans.Checked)
                    {
                        exportScanType = ExportScanTypes.MsScans;
                    }
                    else if (this.buttonMSnScans.Checked)
                    {
                        exportScanType = ExportScanTypes.MsnScans;
                    }

                    // Check for the spectra/chromatogram data.
                    if (this.buttonMSData.Checked)
                    {
                        spectralDataType = SpectralDataTypes.MsSpectralData;
                    }
                    else if (this.buttonPDAData.Checked)
                    {
                        spectralDataType = SpectralDataTypes.PDASpectralData;
                    }
                    else if (this.buttonUVData.Checked)
                    {
                        spectralDataType = SpectralDataTypes.UVSpectralData;
                    }

                    // Determine the chromatogram type.
                    if (this.checkboxChromatogram.Checked)
                    {
                        chromatogramType = this.buttonBasePeak.Checked
                                               ? ChromatogramTypes.BasePeakChromatogram
                                               : ChromatogramTypes.TicChromatogram;
                    }

                    // Convert.ToInt32 throws a FormatException on non-numeric text, so a typed
                    // letter in either scan box aborts the Add with an unhandled exception.
                    firstScan = this.GetScanNumber(this.editorStartScan);
                    lastScan = this.GetScanNumber(this.editorEndScan);
                    rawFile = this.InputFile;
                    xmlFile = this.OutputFile;
                    break;

                case "SRF to mzML":
                    conversionType = ConversionTypes.SrfToMzmlConversion;
                    format = XMLFormatTypes.mzMLFormat;
                    srfFile = this.InputFile;
                    xmlFile = this.OutputFile;
                    break;

                case "mzML to DTA(s)":
                    conversionType = ConversionTypes.MzmlToDtaConversion;
                    format = XMLFormatTypes.mzMLFormat;
                    dtaFolder = this.OutputFile;
                    xmlFile = this.InputFile;
                    break;

                case "mzML to RAW":
                    conversionType = ConversionTypes.MzmlToRawConversion;
                    format = XMLFormatTypes.mzMLFormat;
                    rawFile = this.OutputFile;
                    xmlFile = this.InputFile;
                    break;

                case "mzML to SRF":
                    conversionType = ConversionTypes.MzmlToSrfConversion;
                    srfFile = this.OutputFile;
                    xmlFile = this.InputFile;
                    break;

                case "Copy RAW file":
                    rawFile = this.InputFile;
                    outputFile = this.OutputFile;
                    conversionType = ConversionTypes.CopyRawFile;
                    spectralDataType = SpectralDataTypes.MsSpectralData;

                    // The customer-reset and profile options are read only for the two copy
                    // actions. Every other conversion queues them as false, whatever the hidden
                    // checkboxes show.
                    resetCustomer = this.clearHeaderCheckBox.Checked;
                    profile = this.profileCheckBox.Checked;
                    break;

                case "Copy All RAW files in folder":
                    rawFolder = this.InputFile;
                    conversionType = ConversionTypes.CopyAllRawFiles;
                    spectralDataType = SpectralDataTypes.MsSpectralData;

                    resetCustomer = this.clearHeaderCheckBox.Checked;
                    profile = this.profileCheckBox.Checked;
                    break;
            }

            // Cases that do not assign a conversion type, including "DTA(s) to SRF", end here with
            // the same message as an empty selection.
            if (conversionType == ConversionTypes.NoConversionType)
            {
                MessageBox.Show(@"No conversion type has been selected!");
                return;
            }

            // The job is only rejected when both paths are empty. If one of them is set, it passes
            // and the other may stay blank.
            if ((this.InputFile.Length < 1) && (this.OutputFile.Length < 1))
            {
                MessageBox.Show(@"Either the input file, output file, or both files are empty!");
                return;
            }

            // Get the contact information
            this.ContactAddress = this.textContactAddress.Text;
            this.ContactEmail = this.textContactEmail.Text;
            this.ContactName = this.textContactName.Text;
            this.ContactOrganization = this.textContactOrganization.Text;
            this.ContactUrl = this.textContactUrl.Text;
            this.Sample = this.textSample.Text;

            // Populate and add the class that contains the conversion information
            var convertFile = new ConvertFile
            {
                StatusTextBox = this.statusTextBox,
                ParentWindow = this.ParentForm,
                ProgressBarControl = this.progressbarStatus,
                ChromatogramType = chromatogramType,
                ConversionType = conversionType,
                ExportScanType = exportScanType,
                SpectralDataType = spectralDataType,
                SrfDataType = SRFDataTypes.AllSrfData,
                XmlFormatType = format,
                FirstScan = firstScan,
                LastScan = lastScan,
                ContactEmail = this.ContactEmail,
                ContactName = this.ContactName,
                ContactOrganization = this.ContactOrganization,
                ContactUrl = this.ContactUrl,
                DtaFolder = dtaFolder,
                OutputFilename = outputFile,
                RawFilename = rawFile,
                RawFileFolder = rawFolder,
                SrfFilename = srfFile,
                XmlFilename = xmlFile,
                AddThermoScientificSection = this.checkboxThermoSection.Checked,
                Customer = customer,
                ResetCustomerInformation = resetCustomer,
                Selected = true,
                SerialNumber = serialNumber,
                UseUi = true,
                WritePreferredStream = profile
            };

            this._listFilesToConvert.Add(convertFile);

            // After an Add, the count is always at least one, so this test always enables Convert.
            if (this._listFilesToConvert.Count > 0)
            {
                this.convertButton.Enabled = true;
            }

            // Populate the process grid with the conversion
            this.PopulateGrid();
        }

        /// <summary>
        /// Handles the clear button click event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void ClickClearButton(object sender, EventArgs e)
        {
            // The queue is emptied but the Convert button stays enabled. A later click is stopped
            // by the empty-list check in ConvertFile.
            this._listFilesToConvert.Clear();
            this.PopulateGrid();
        }

        /// <summary>
        /// Handles the convert file event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void ConvertFile(object sender, EventArgs e)
        {
            // Check the file list.
            if (this._listFilesToConvert.Count == 0)
            {
                MessageBox.Show(@"No conversion items/objects have been selected!");
                return;
            }

            // Disable the convert button.
            this.convertButton.Enabled = false;

            // Get the selection status from the grid.
            foreach (var row in this.processingGrid.Rows)
            {
                // Grid rows are matched to queued jobs by row index, so this relies on the grid
                // holding exactly one row per job in queue order; header-click sorting (SortMulti)
                // or any row count that differs from the list would set Selected on the wrong job
                // or index past the end of the list.
                this._listFilesToConvert[row.Index].Selected = Convert.ToBoolean(row.Cells["Selected"].Text);
            }

            // Convert all of the files that are selected.
            foreach (var convertFile in this._listFilesToConvert)
            {
                // The shared status box and progress bar are reset for every queued job, selected
                // or not, so only the output of the last job that ran stays visible.
                convertFile.StatusTextBox.Text = string.Empty;
                convertFile.ProgressBarControl.Minimum = 0;
                convertFile.ProgressBarControl.Maximum = 100;
                convertFile.ProgressBarControl.Value = 0;
                if (convertFile.Selected)
                {
                    // Jobs run one after another on the UI thread, so the dialog does not respond
                    // to input until the whole queue finishes.
                    convertFile.Convert();
                }
            }

            // Enable the convert button.
            this.convertButton.Enabled = true;
        }

        /// <summary>
        /// Handles the data type selection change.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void DataTypeCheckedChanged(object sender, EventArgs e)
        {
            // Allow/disallow export scan options.
            if (this.buttonMSData.Checked)
            {
                this.panelExportScanOptions.Enabled = true;
            }
            else if (this.buttonPDAData.Checked)
            {
                this.panelExportScanOptions.Enabled = false;
            }
            else if (this.buttonUVData.Checked)
            {
                this.panelExportScanOptions.Enabled = false;
            }

            this.UpdateScanRange();
        }

        /// <summary>
        /// Gets the scan number from the text box.
        /// </summary>
        /// <param name="textBox">
        /// The text box.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private int GetScanNumber(TextBox textBox)
        {
            var scanNumber = textBox.Text;
            // An empty box yields 0, which downstream code and the grid treat as "no scan limit".
            // Any other text must parse as an int or Convert throws.
            if (scanNumber.IsNullOrEmpty())
            {
                return 0;
            }

            return Convert.ToInt32(scanNumber);
        }

        /// <summary>
        /// InitializeLayout callback for the UltraWinGrid.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void InitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            // Layout only applies to the band built by PopulateGrid. Any other band key is left
            // with the grid's default activation and widths.
            if (e.Layout.Bands[0].Key != "Processing")
            {
                return;
            }

            foreach (var column in e.Layout.Bands[0].Columns)
            {
                // Every column is made read-only first, then "Selected" is reopened for editing,
                // so the checkbox is the only cell a user can change.
                column.CellActivation = Activation.Disabled;
                column.Header.Appearance.TextHAlign = HAlign.Center;
                switch (column.Key)
                {
                    case "Selected":
                        column.CellActivation = Activation.AllowEdit;
                        column.CellAppearance.TextHAlign = HAlign.Center;
                        break;
                    case "Input File":
                        column.CellAppearance.TextHAlign = HAlign.Left;
                        column.Width = 200;
                        break;
                    case "Output File":
                        column.CellAppearance.TextHAlign = HAlign.Left;
                        column.Width = 200;
                        break;
                    case "Type":
                        column.CellAppearance.TextHAlign = HAlign.Center;
                        column.Width = 150;
                        break;
                    case "Data Type":
                        column.CellAppearance.TextHAlign = HAlign.Center;
                        column.Width = 150;
                        break;
                    case "Scan Type":
                        column.CellAppearance.TextHAlign = HAlign.Center;
                        column.Width = 150;
                        break;
                    case "First Scan":
                        column.CellAppearance.TextHAlign = HAlign.Right;
                        column.Width = 100;
                        break;
                    case "Last Scan":
                        column.CellAppearance.TextHAlign = HAlign.Right;
                        column.Width = 100;
                        break;
                }
            }

            e.Layout.UseFixedHeaders = true;
            // The "Selected" column is indexed by key, so it must exist in the band or this line
            // throws. PopulateGrid always adds it.
            e.Layout.Bands[0].Columns["Selected"].Header.Fixed = true;
        }

        /// <summary>
        /// Load callback for the parameters dialog.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void LoadParametersDialog(object sender, EventArgs e)
        {
            // Add the version to the title bar.
            this.Text = @"Northwind Instruments RAW File Utilities (version " + this._fileVersion + @")";

            // Get the instrument/device information.
            if (this.ConversionType == ConversionTypes.RawToMgfConversion)
            {
                var raw = new RAWFile();
                this._listOfInstruments = raw.CheckRawFile(this.InputFile);
            }

            // Show the default input/output file.
            this.textInputFile.Text = this.InputFile;
            this.textOutputFile.Text = this.OutputFile;

            // Show the contact information.
            this.textContactAddress.Text = this.ContactAddress;
            this.textContactEmail.Text = this.ContactEmail;
            this.textContactName.Text = this.ContactName;
            this.textContactOrganization.Text = this.ContactOrganization;
            this.textContactUrl.Text = this.ContactUrl;
            this.textSample.Text = this.Sample;

            // Clear the selected text of the conversion options combo box.
            this.actionsComboBox.SelectedText = string.Empty;

            // Determine the conversion from the command line options.
            var sConversionType = "RAW to mzML";
            switch (this.ConversionType)
            {
                case ConversionTypes.NoConversionType:
                    break;

                case ConversionTypes.DtaToSrfConversion:

                    // Not using DTA2SRF as an option.
                    if (this.XmlFormatType == XMLFormatTypes.mzMLFormat)
                    {
                        sConversionType = "DTA(s) to mzML";
                    }

                    break;

                case ConversionTypes.RawToMgfConversion:

                    // Not using Raw2DTA as an option.
                    if (this.XmlFormatType == XMLFormatTypes.mzMLFormat)
                    {
                        sConversionType = "RAW to mzML";
                    }

                    break;

                case ConversionTypes.SrfToMzmlConversion:

                    // Defaults to mzML.
                    if (this.XmlFormatType == XMLFormatTypes.mzMLFormat)
                    {
                        sConversionType = "SRF to mzML";
                    }

                    break;

                case ConversionTypes.MzmlToDtaConversion:

                    // Defaults to mzML.
                    if (this.XmlFormatType == XMLFormatTypes.mzMLFormat)
                    {
                        sConversionType = "mzML to DTA(s)";
                    }

                    break;

                case ConversionTypes.MzmlToRawConversion:

                    // Defaults to mzML.
                    if (this.XmlFormatType == XMLFormatTypes.mzMLFormat)
                    {
                        sConversionType = "mzML to RAW";
                    }

                    break;

                case ConversionTypes.MzmlToSrfConversion:

                    // Not using PepXML2SRF as an option.
                    break;
            }

            // Select the item in the combo box.
            var index = this.actionsComboBox.FindStringExact(sConversionType);
            if (index > -1)
            {
                // Setting SelectedIndex raises SelectedValueChanged, which shows and hides panels
                // and overwrites this.ConversionType with the type of the chosen item.
                this.actionsComboBox.SelectedIndex = index;
            }

            // Set the scan types.
            switch (this.ExportScanType)
            {
                case ExportScanTypes.AllScans:
                    this.buttonAllScans.Checked = true;
                    break;

                case ExportScanTypes.MsScans:
                    this.buttonMSScans.Checked = true;
                    break;

                case ExportScanTypes.MsnScans:
                    this.buttonMSnScans.Checked = true;
                    break;
            }

            // Set the data channel types.
            switch (this.SpectralDataType)
            {
                case SpectralDataTypes.MsSpectralData:
                    this.buttonMSData.Checked = true;
                    break;

                case SpectralDataTypes.PDASpectralData:
                    this.buttonPDAData.Checked = true;
                    break;

                case SpectralDataTypes.UVSpectralData:
                    this.buttonUVData.Checked = true;
                    break;
            }

            // Update the panel based on the export data type.
            this.UpdateScanDataType();

            // Disallow/allow scan types.
            this.UpdateScanRange();

            // This relies on Undefined being the lowest enum value, so any real chromatogram type
            // from the caller turns the checkbox on.
            if (this.ChromatogramType > ChromatogramTypes.NoChromatogram)
            {
                this.checkboxChromatogram.Checked = true;
            }

            if (this.checkboxChromatogram.Checked)
            {
                this.buttonTIC.Enabled = true;
                this.buttonBasePeak.Enabled = true;
            }
            else
            {
                this.buttonTIC.Enabled = false;
                this.buttonBasePeak.Enabled = false;
            }

            // Disable the convert button.
            this.convertButton.Enabled = false;

            // Populate the grid.
            this.PopulateGrid();
        }

        /// <summary>
        /// Populated the ultra grid with the conversions.
        /// </summary>
        private void PopulateGrid()
        {
            // Clear the data source.
            this.processingGrid.DataSource = null;

            // Create a new DataSet with a single table and fill the grid.
            var ds = new DataSet("Processing");
            // The table name must stay "Processing", because InitializeLayout only styles a band
            // whose key matches it and ignores every other band.
            var dt = new DataTable("Processing");

            // Setup the columns.
            dt.Columns.Add(new DataColumn("Selected", typeof(bool)));
            dt.Columns.Add(new DataColumn("Input File", typeof(string)));
            dt.Columns.Add(new DataColumn("Output File", typeof(string)));
            dt.Columns.Add(new DataColumn("Type", typeof(string)));
            dt.Columns.Add(new DataColumn("Data Type", typeof(string)));
            dt.Columns.Add(new DataColumn("Scan Type", typeof(string)));
            dt.Columns.Add(new DataColumn("First Scan", typeof(string)));
            dt.Columns.Add(new DataColumn("Last Scan", typeof(string)));

            // Add the rows to the table.
            if (this._listFilesToConvert.Count > 0)
            {
                // Add each row to the table.
                foreach (var convertFile in this._listFilesToConvert)
                {
                    // Create a new row.
                    var row = dt.NewRow();

                    // Set the values.
                    row["Selected"] = convertFile.Selected;
                    // This switch reads each queued job's own ConversionType, so every row shows
                    // the file paths that match its conversion.
                    switch (convertFile.ConversionType)
                    {
                        case ConversionTypes.DtaToSrfConversion:

                            // DTA(s) to SRF
                            row["Input File"] = convertFile.DtaFolder;
                            row["Output File"] = convertFile.SrfFilename;
                            break;

                        case ConversionTypes.DtaToMzmlConversion:

                            // DTA(s) to mzXML/mzML
                            row["Input File"] = convertFile.DtaFolder;
                            row["Output File"] = convertFile.XmlFilename;
                            break;

                        case ConversionTypes.RawToMgfConversion:

                            // RAW to DTA(s)
                            row["Input File"] = convertFile.RawFilename;
                            break;

                        case ConversionTypes.RawFolderToMzmlConversion:

                            // RAW files to mzXML/mzML
                            row["Input File"] = convertFile.RawFileFolder;
                            break;

                        case ConversionTypes.RawToMzmlConversion:

                            // RAW to XML (pepXML/mzXML/mzML)
                            row["Input File"] = convertFile.RawFilename;
                            row["Output File"] = convertFile.XmlFilename;
                            break;

                        case ConversionTypes.SrfToMzmlConversion:

                            // SRF to XML (pepXML)
                            row["Input File"] = convertFile.SrfFilename;
                            row["Output File"] = convertFile.XmlFilename;
                            break;

                        case ConversionTypes.MzmlToDtaConversion:

                            // XML to DTA(s)
                            row["Input File"] = convertFile.XmlFilename;
                            row["Output File"] = convertFile.DtaFolder;
                            break;

                        case ConversionTypes.MzmlToRawConversion:

                            // XML (mzXML/mzML) to RAW file
                            row["Input File"] = convertFile.XmlFilename;
                            row["Output File"] = convertFile.RawFilename;
                            break;

                        case ConversionTypes.MzmlToSrfConversion:

                            // XML (mzXML/mzML) to SRF
                            row["Input File"] = convertFile.XmlFilename;
                            row["Output File"] = convertFile.SrfFilename;
                            break;

                        case ConversionTypes.CopyRawFile:

                            // Copy a RAW file
                            row["Input File"] = convertFile.RawFilename;
                            row["Output File"] = convertFile.OutputFilename;
                            break;

                        case ConversionTypes.CopyAllRawFiles:

                            // Copy all RAW files in a folder
                            row["Input File"] = convertFile.RawFileFolder;
                            break;

                        default:
                            row["Input File"] = string.Empty;
                            row["Output File"] = string.Empty;
                            break;
                    }

                    // Enum values are stored as their names in string columns, so the grid shows
                    // text such as "Raw2Xml" rather than the combo box wording.
                    row["Type"] = convertFile.ConversionType;
                    row["Data Type"] = convertFile.SpectralDataType;
                    row["Scan Type"] = convertFile.ExportScanType;
                    // A scan number of zero or less shows as a blank cell. GetScanNumber returns 0
                    // for an empty box, so an empty field and "no range given" look the same in
                    // the grid.
                    row["First Scan"] = convertFile.FirstScan > 0 ? convertFile.FirstScan.ToString() : string.Empty;
                    row["Last Scan"] = convertFile.LastScan > 0 ? convertFile.LastScan.ToString() : string.Empty;

                    // Add the row to the table.
                    dt.Rows.Add(row);
                }
            }

            // Set the data source.
            ds.Tables.Add(dt);
            // Binding a DataSet whose table is named "Processing" makes the root band key
            // "Processing", which InitializeLayout checks for.
            this.processingGrid.DataSource = ds;
        }

        /// <summary>
        /// Selected value changed for the combo box.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void SelectedValueChanged(object sender, EventArgs e)
        {
            // Show the primary options.
            this.optionsPrimaryGroupBox.Show();
            this.panelExportScanOptions.Show();
            this.panelExportDataTypes.Show();

            // Show the scan range panel.
            this.panelScanRange.Show();

            this.panelChromatogram.Show();

            // Show the output file.
            this.labelOutputFile.Show();
            this.textOutputFile.Show();
            this.buttonOutputFile.Show();

            this.checkboxThermoSection.Show();

            // Hide the secondary options.
            this.optionsSecondaryGroupBox.Hide();

            // Get the selected conversion type.
            var sConversionType = this.actionsComboBox.SelectedItem.ToString();

            // Check for the RAWs in folder to mzML - RAWFile2XML
            if (sConversionType == "RAW files folder to mzML")
            {
                this.panelExportScanOptions.Hide();
                this.panelExportDataTypes.Hide();
                this.panelScanRange.Hide();

                this.labelOutputFile.Hide();
                this.textOutputFile.Hide();
                this.buttonOutputFile.Hide();
            }
            else if (sConversionType == "RAW to MGF")
            {
                this.panelChromatogram.Hide();

                this.checkboxThermoSection.Hide();
            }
            else if (sConversionType == "RAW to mzML")
            {
                // Default to MS data only.
                this.buttonMSData.Checked = true;
                // For RAW to mzML only MS data can be chosen, which overrides the device-based
                // enabling done in UpdateScanDataType.
                this.buttonMSData.Enabled = true;
                this.buttonPDAData.Enabled = false;
                this.buttonUVData.Enabled = false;
            }
            else if (sConversionType == "Copy RAW file")
            {
                this.optionsPrimaryGroupBox.Hide();
                this.optionsSecondaryGroupBox.Show();
            }
            else if (sConversionType == "Copy All RAW files in folder")
            {
                this.optionsPrimaryGroupBox.Hide();
                this.optionsSecondaryGroupBox.Show();

                this.labelOutputFile.Hide();
                this.textOutputFile.Hide();
                this.buttonOutputFile.Hide();
            }
            else
            {
                // Hide the primary options.
                this.optionsPrimaryGroupBox.Hide();
            }

            // This text-to-enum mapping repeats the one in ClickAddButton. Both must change
            // together with the combo box items in the designer, or the file pickers and the
            // queued jobs will use different types.
            switch (sConversionType)
            {
                case "":
                    break;

                case "DTA(s) to SRF":
                    this.ConversionType = ConversionTypes.DtaToSrfConversion;
                    break;

                case "DTA(s) to mzML":
                    this.ConversionType = ConversionTypes.DtaToMzmlConversion;
                    break;

                case "RAW files folder to mzML":
                    this.ConversionType = ConversionTypes.RawFolderToMzmlConversion;
                    break;

                case "RAW to MGF":
                    this.ConversionType = ConversionTypes.RawToMgfConversion;
                    break;

                case "RAW to mzML":
                    this.ConversionType = ConversionTypes.RawToMzmlConversion;
                    break;

                case "SRF to mzML":
                    this.ConversionType = ConversionTypes.SrfToMzmlConversion;
                    break;

                case "mzML to DTA(s)":
                    this.ConversionType = ConversionTypes.MzmlToDtaConversion;
                    break;

                case "mzML to RAW":
                    this.ConversionType = ConversionTypes.MzmlToRawConversion;
                    break;

                case "mzML to SRF":
                    this.ConversionType = ConversionTypes.MzmlToSrfConversion;
                    break;

                case "Copy RAW file":
                    this.ConversionType = ConversionTypes.CopyRawFile;
                    break;

                case "Copy All RAW files in folder":
                    this.ConversionType = ConversionTypes.CopyAllRawFiles;
                    break;
            }
        }

        /// <summary>
        /// Handles the input file button click event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void SelectInputFile(object sender, EventArgs e)
        {
            // Check for batch conversion of DTA(s) to SRF - DTA folder.
            if (this.ConversionType == ConversionTypes.DtaToSrfConversion)
            {
                var dlgFolder = new FolderBrowserDialog { ShowNewFolderButton = false };
                // The folder dialog only opens at this fixed path if it exists on the machine. The
                // picked folder is not remembered in _dataFolder.
                dlgFolder.SelectedPath = @"C:\Xcalibur\Sequest";
                if (dlgFolder.ShowDialog() == DialogResult.OK)
                {
                    this.InputFile = dlgFolder.SelectedPath;
                    this.textInputFile.Text = this.InputFile;
                }
            }
            else if (this.ConversionType == ConversionTypes.RawFolderToMzmlConversion
                     || this.ConversionType == ConversionTypes.CopyAllRawFiles)
            {
                var dlgFolder = new FolderBrowserDialog { ShowNewFolderButton = false };
                dlgFolder.SelectedPath = @"C:\Xcalibur\Data";
                if (dlgFolder.ShowDialog() == DialogResult.OK)
                {
                    this.InputFile = dlgFolder.SelectedPath;
                    this.textInputFile.Text = this.InputFile;
                }
            }
            else
            {
                // Single file selection.
                var dlg = new OpenFileDialog { CheckFileExists = false, Multiselect = false };
                dlg.InitialDirectory = this._dataFolder;
                if (this.ConversionType == ConversionTypes.RawToMgfConversion || this.ConversionType == ConversionTypes.RawToMzmlConversion
                    || this.ConversionType == ConversionTypes.CopyRawFile)
                {
                    // Extensions based on the file type
                    dlg.Filter = @"RAW file (*.raw)|*.raw";
                }
                else if (this.ConversionType == ConversionTypes.SrfToMzmlConversion)
                {
                    dlg.Filter = @"SRF files (*.srf)|*.srf";
                }
                else
                {
                    dlg.Filter = @"mzML files (*.mzML)|*.mzML|XML files (*.xml)|*.xml";
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Get the file information
                    this.InputFile = dlg.FileName;
                    // The folder of the chosen file becomes the starting directory for later input
                    // and output file dialogs.
                    this._dataFolder = Path.GetDirectoryName(this.InputFile);
                    this.textInputFile.Text = this.InputFile;

                    // Check for the MS device channels.
                    if (this.ConversionType == ConversionTypes.RawToMgfConversion)
                    {
                        var raw = new RAWFile();
                        this._listOfInstruments = raw.CheckRawFile(this.InputFile);

                        // Update the data type run-time panel and the scan range.
                        this.UpdateScanDataType();
                        this.UpdateScanRange();
                    }

                    // Check for the RAW to mzML conversion.
                    if (this.ConversionType == ConversionTypes.RawToMzmlConversion)
                    {
                        // Suggest the output file.
                        this.textOutputFile.Text = Path.ChangeExtension(this.InputFile, ".mzML");

                        // Get the scan range for the UI.
                        var firstScan = 0;
                        var lastScan = 0;
                        var raw = new RAWFile();
                        raw.GetScanRange(this.InputFile, out firstScan, out lastScan);
                        // The scan boxes are only filled when both numbers are positive, so a
                        // failed read leaves any earlier values in place.
                        if (firstScan > 0 && lastScan > 0)
                        {
                            this.editorStartScan.Text = firstScan.ToString();
                            this.editorEndScan.Text = lastScan.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the output file button click event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void SelectOutputFile(object sender, EventArgs e)
        {
            // Check for batch conversion of mzXML to DTA(s) - DTA folder.
            if (this.ConversionType == ConversionTypes.MzmlToDtaConversion)
            {
                var dlgFolder = new FolderBrowserDialog { ShowNewFolderButton = false };
                dlgFolder.SelectedPath = @"C:\Xcalibur\Sequest";
                if (dlgFolder.ShowDialog() == DialogResult.OK)
                {
                    this.OutputFile = dlgFolder.SelectedPath;
                    this.textOutputFile.Text = this.OutputFile;
                }
            }
            else
            {
                // Single file selection.
                var dlg = new SaveFileDialog { OverwritePrompt = false };
                if (this.ConversionType == ConversionTypes.MzmlToRawConversion
                    || this.ConversionType == ConversionTypes.CopyRawFile)
                {
                    dlg.Filter = @"RAW file (*.raw)|*.raw";
                    dlg.InitialDirectory = this._dataFolder;
                }
                else if (this.ConversionType == ConversionTypes.RawToMgfConversion)
                {
                    dlg.Filter = @"MGF file (*.mgf)|*.mgf";
                    dlg.InitialDirectory = this._dataFolder;
                }
                else if (this.ConversionType == ConversionTypes.DtaToSrfConversion)
                {
                    dlg.Filter = @"SRF files (*.srf)|*.srf";
                    dlg.InitialDirectory = @"C:\Xcalibur\Sequest";
                }
                else
                {
                    dlg.Filter = @"mzML files (*.mzML)|*.mzML|XML files (*.xml)|*.xml";
                    dlg.InitialDirectory = this._dataFolder;
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Get the file information
                    this.OutputFile = dlg.FileName;
                    this.textOutputFile.Text = this.OutputFile;
                }
            }
        }

        /// <summary>
        /// Handles the vendor section check box change.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void ThermoSectionCheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The update scan data type.
        /// </summary>
        private void UpdateScanDataType()
        {
            // Every data-type button starts disabled and is only re-enabled for a device type
            // found in the RAW file, so a file with no PDA channel cannot offer PDA data.
            this.buttonMSData.Enabled = false;
            this.buttonPDAData.Enabled = false;
            this.buttonUVData.Enabled = false;
            if (this._listOfInstruments.Count > 0)
            {
                foreach (var instrument in this._listOfInstruments)
                {
                    if (instrument.DeviceType == Device.MS)
                    {
                        this.buttonMSData.Enabled = true;
                    }

                    if (instrument.DeviceType == Device.Pda)
                    {
                        this.buttonPDAData.Enabled = true;
                    }

                    if (instrument.DeviceType == Device.UV)
                    {
                        this.buttonUVData.Enabled = true;
                    }
                }
            }
            else
            {
                // No device information, default to all scans.
                this.buttonAllScans.Checked = true;
            }
        }

        /// <summary>
        /// Updates the scan range.
        /// </summary>
        private void UpdateScanRange()
        {
            if (this._listOfInstruments.Count > 0)
            {
                // The range starts at -1 so the boxes below are left untouched unless a device of
                // the checked type is found. When several devices share a type, the last one in
                // the list sets the range.
                this._firstScan = -1;
                this._lastScan = -1;
                foreach (var instrument in this._listOfInstruments)
                {
                    // Get the scan range of the selected data.
                    if (this.buttonMSData.Checked && instrument.DeviceType == Device.MS)
                    {
                        this._firstScan = instrument.FirstScan;
                        this._lastScan = instrument.LastScan;
                    }

                    if (this.buttonPDAData.Checked && instrument.DeviceType == Device.Pda)
                    {
                        this._firstScan = instrument.FirstScan;
                        this._lastScan = instrument.LastScan;
                    }

                    if (this.buttonUVData.Checked && instrument.DeviceType == Device.UV)
                    {
                        this._firstScan = instrument.FirstScan;
                        this._lastScan = instrument.LastScan;
                    }
                }

                // Both ends must be positive. For example, MS device scans 1 to 4200 fill the
                // boxes with "1" and "4200".
                if (this._firstScan > 0 && this._lastScan > 0)
                {
                    this.editorStartScan.Text = this._firstScan.ToString();
                    this.editorEndScan.Text = this._lastScan.ToString();
                }
            }
        }
        #endregion
    }
}
