namespace ThermoFisher.CreatePSIFile
{
    partial class ParametersDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Forms Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance17 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance32 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParametersDialog));
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.boxBasicParameters = new System.Windows.Forms.GroupBox();
            this.clearButton = new System.Windows.Forms.Button();
            this.optionsSecondaryGroupBox = new System.Windows.Forms.GroupBox();
            this.numberLabel = new System.Windows.Forms.Label();
            this.serialNumberTextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.clearHeaderCheckBox = new System.Windows.Forms.CheckBox();
            this.profileCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsPrimaryGroupBox = new System.Windows.Forms.GroupBox();
            this.panelExportDataTypes = new System.Windows.Forms.Panel();
            this.buttonUVData = new System.Windows.Forms.RadioButton();
            this.buttonPDAData = new System.Windows.Forms.RadioButton();
            this.buttonMSData = new System.Windows.Forms.RadioButton();
            this.panelExportScanOptions = new System.Windows.Forms.Panel();
            this.buttonMSnScans = new System.Windows.Forms.RadioButton();
            this.buttonMSScans = new System.Windows.Forms.RadioButton();
            this.buttonAllScans = new System.Windows.Forms.RadioButton();
            this.panelScanRange = new System.Windows.Forms.Panel();
            this.editorEndScan = new System.Windows.Forms.TextBox();
            this.editorStartScan = new System.Windows.Forms.TextBox();
            this.labelTo = new System.Windows.Forms.Label();
            this.labelScanRange = new System.Windows.Forms.Label();
            this.panelChromatogram = new System.Windows.Forms.Panel();
            this.buttonBasePeak = new System.Windows.Forms.RadioButton();
            this.buttonTIC = new System.Windows.Forms.RadioButton();
            this.checkboxChromatogram = new System.Windows.Forms.CheckBox();
            this.checkboxThermoSection = new System.Windows.Forms.CheckBox();
            this.addButton = new System.Windows.Forms.Button();
            this.textOutputFile = new System.Windows.Forms.TextBox();
            this.textInputFile = new System.Windows.Forms.TextBox();
            this.buttonOutputFile = new System.Windows.Forms.Button();
            this.buttonInputFile = new System.Windows.Forms.Button();
            this.actionsComboBox = new System.Windows.Forms.ComboBox();
            this.labelConversionType = new System.Windows.Forms.Label();
            this.labelInputFile = new System.Windows.Forms.Label();
            this.labelOutputFile = new System.Windows.Forms.Label();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.boxAdditionalParameters = new System.Windows.Forms.GroupBox();
            this.textSample = new System.Windows.Forms.TextBox();
            this.textContactEmail = new System.Windows.Forms.TextBox();
            this.textContactUrl = new System.Windows.Forms.TextBox();
            this.textContactAddress = new System.Windows.Forms.TextBox();
            this.textContactOrganization = new System.Windows.Forms.TextBox();
            this.textContactName = new System.Windows.Forms.TextBox();
            this.labelContactOrganization = new System.Windows.Forms.Label();
            this.labelSample = new System.Windows.Forms.Label();
            this.labelContactEmail = new System.Windows.Forms.Label();
            this.labelContactURL = new System.Windows.Forms.Label();
            this.labelContactAddress = new System.Windows.Forms.Label();
            this.labelContactName = new System.Windows.Forms.Label();
            this.progressbarStatus = new System.Windows.Forms.ProgressBar();
            this.convertButton = new System.Windows.Forms.Button();
            this.processingGrid = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.statusTextBox = new System.Windows.Forms.TextBox();
            this.parametersTabControl = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            this.boxBasicParameters.SuspendLayout();
            this.optionsSecondaryGroupBox.SuspendLayout();
            this.optionsPrimaryGroupBox.SuspendLayout();
            this.panelExportDataTypes.SuspendLayout();
            this.panelExportScanOptions.SuspendLayout();
            this.panelScanRange.SuspendLayout();
            this.panelChromatogram.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            this.boxAdditionalParameters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.processingGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.parametersTabControl)).BeginInit();
            this.parametersTabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.boxBasicParameters);
            this.ultraTabPageControl1.Location = new System.Drawing.Point(1, 23);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            this.ultraTabPageControl1.Size = new System.Drawing.Size(700, 235);
            // 
            // boxBasicParameters
            // 
            this.boxBasicParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.boxBasicParameters.Controls.Add(this.clearButton);
            this.boxBasicParameters.Controls.Add(this.optionsSecondaryGroupBox);
            this.boxBasicParameters.Controls.Add(this.optionsPrimaryGroupBox);
            this.boxBasicParameters.Controls.Add(this.addButton);
            this.boxBasicParameters.Controls.Add(this.textOutputFile);
            this.boxBasicParameters.Controls.Add(this.textInputFile);
            this.boxBasicParameters.Controls.Add(this.buttonOutputFile);
            this.boxBasicParameters.Controls.Add(this.buttonInputFile);
            this.boxBasicParameters.Controls.Add(this.actionsComboBox);
            this.boxBasicParameters.Controls.Add(this.labelConversionType);
            this.boxBasicParameters.Controls.Add(this.labelInputFile);
            this.boxBasicParameters.Controls.Add(this.labelOutputFile);
            this.boxBasicParameters.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.boxBasicParameters.Location = new System.Drawing.Point(1, 1);
            this.boxBasicParameters.Margin = new System.Windows.Forms.Padding(0);
            this.boxBasicParameters.Name = "boxBasicParameters";
            this.boxBasicParameters.Padding = new System.Windows.Forms.Padding(0);
            this.boxBasicParameters.Size = new System.Drawing.Size(699, 235);
            this.boxBasicParameters.TabIndex = 0;
            this.boxBasicParameters.TabStop = false;
            // 
            // clearButton
            // 
            this.clearButton.Location = new System.Drawing.Point(618, 205);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 11;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.ClickClearButton);
            // 
            // optionsSecondaryGroupBox
            // 
            this.optionsSecondaryGroupBox.Controls.Add(this.numberLabel);
            this.optionsSecondaryGroupBox.Controls.Add(this.serialNumberTextBox);
            this.optionsSecondaryGroupBox.Controls.Add(this.nameLabel);
            this.optionsSecondaryGroupBox.Controls.Add(this.nameTextBox);
            this.optionsSecondaryGroupBox.Controls.Add(this.clearHeaderCheckBox);
            this.optionsSecondaryGroupBox.Controls.Add(this.profileCheckBox);
            this.optionsSecondaryGroupBox.Location = new System.Drawing.Point(92, 85);
            this.optionsSecondaryGroupBox.Margin = new System.Windows.Forms.Padding(1);
            this.optionsSecondaryGroupBox.Name = "optionsSecondaryGroupBox";
            this.optionsSecondaryGroupBox.Padding = new System.Windows.Forms.Padding(1);
            this.optionsSecondaryGroupBox.Size = new System.Drawing.Size(340, 123);
            this.optionsSecondaryGroupBox.TabIndex = 8;
            this.optionsSecondaryGroupBox.TabStop = false;
            // 
            // numberLabel
            // 
            this.numberLabel.AutoSize = true;
            this.numberLabel.Location = new System.Drawing.Point(25, 81);
            this.numberLabel.Name = "numberLabel";
            this.numberLabel.Size = new System.Drawing.Size(74, 13);
            this.numberLabel.TabIndex = 10;
            this.numberLabel.Text = "Serial number:";
            this.numberLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // serialNumberTextBox
            // 
            this.serialNumberTextBox.Location = new System.Drawing.Point(101, 77);
            this.serialNumberTextBox.Name = "serialNumberTextBox";
            this.serialNumberTextBox.Size = new System.Drawing.Size(206, 20);
            this.serialNumberTextBox.TabIndex = 9;
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(60, 56);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(38, 13);
            this.nameLabel.TabIndex = 8;
            this.nameLabel.Text = "Name:";
            this.nameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(101, 52);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(206, 20);
            this.nameTextBox.TabIndex = 7;
            // 
            // clearHeaderCheckBox
            // 
            this.clearHeaderCheckBox.AutoSize = true;
            this.clearHeaderCheckBox.Location = new System.Drawing.Point(5, 29);
            this.clearHeaderCheckBox.Name = "clearHeaderCheckBox";
            this.clearHeaderCheckBox.Size = new System.Drawing.Size(249, 17);
            this.clearHeaderCheckBox.TabIndex = 1;
            this.clearHeaderCheckBox.Text = "Clear customer fields (names and serial number)";
            this.clearHeaderCheckBox.UseVisualStyleBackColor = true;
            // 
            // profileCheckBox
            // 
            this.profileCheckBox.AutoSize = true;
            this.profileCheckBox.Checked = true;
            this.profileCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.profileCheckBox.Location = new System.Drawing.Point(5, 9);
            this.profileCheckBox.Name = "profileCheckBox";
            this.profileCheckBox.Size = new System.Drawing.Size(262, 17);
            this.profileCheckBox.TabIndex = 0;
            this.profileCheckBox.Text = "Save profile data (disabling will create smaller files)";
            this.profileCheckBox.UseVisualStyleBackColor = true;
            // 
            // optionsPrimaryGroupBox
            // 
            this.optionsPrimaryGroupBox.Controls.Add(this.panelExportDataTypes);
            this.optionsPrimaryGroupBox.Controls.Add(this.panelExportScanOptions);
            this.optionsPrimaryGroupBox.Controls.Add(this.panelScanRange);
            this.optionsPrimaryGroupBox.Controls.Add(this.panelChromatogram);
            this.optionsPrimaryGroupBox.Controls.Add(this.checkboxThermoSection);
            this.optionsPrimaryGroupBox.Location = new System.Drawing.Point(92, 85);
            this.optionsPrimaryGroupBox.Margin = new System.Windows.Forms.Padding(1);
            this.optionsPrimaryGroupBox.Name = "optionsPrimaryGroupBox";
            this.optionsPrimaryGroupBox.Padding = new System.Windows.Forms.Padding(1);
            this.optionsPrimaryGroupBox.Size = new System.Drawing.Size(388, 140);
            this.optionsPrimaryGroupBox.TabIndex = 8;
            this.optionsPrimaryGroupBox.TabStop = false;
            // 
            // panelExportDataTypes
            // 
            this.panelExportDataTypes.Controls.Add(this.buttonUVData);
            this.panelExportDataTypes.Controls.Add(this.buttonPDAData);
            this.panelExportDataTypes.Controls.Add(this.buttonMSData);
            this.panelExportDataTypes.Location = new System.Drawing.Point(6, 9);
            this.panelExportDataTypes.Name = "panelExportDataTypes";
            this.panelExportDataTypes.Size = new System.Drawing.Size(238, 25);
            this.panelExportDataTypes.TabIndex = 8;
            // 
            // buttonUVData
            // 
            this.buttonUVData.AutoSize = true;
            this.buttonUVData.Location = new System.Drawing.Point(166, 4);
            this.buttonUVData.Name = "buttonUVData";
            this.buttonUVData.Size = new System.Drawing.Size(66, 17);
            this.buttonUVData.TabIndex = 3;
            this.buttonUVData.Text = "UV Data";
            this.buttonUVData.UseVisualStyleBackColor = true;
            // 
            // buttonPDAData
            // 
            this.buttonPDAData.AutoSize = true;
            this.buttonPDAData.Location = new System.Drawing.Point(82, 4);
            this.buttonPDAData.Name = "buttonPDAData";
            this.buttonPDAData.Size = new System.Drawing.Size(73, 17);
            this.buttonPDAData.TabIndex = 2;
            this.buttonPDAData.Text = "PDA Data";
            this.buttonPDAData.UseVisualStyleBackColor = true;
            this.buttonPDAData.CheckedChanged += new System.EventHandler(this.DataTypeCheckedChanged);
            // 
            // buttonMSData
            // 
            this.buttonMSData.AutoSize = true;
            this.buttonMSData.Checked = true;
            this.buttonMSData.Location = new System.Drawing.Point(4, 4);
            this.buttonMSData.Name = "buttonMSData";
            this.buttonMSData.Size = new System.Drawing.Size(67, 17);
            this.buttonMSData.TabIndex = 1;
            this.buttonMSData.TabStop = true;
            this.buttonMSData.Text = "MS Data";
            this.buttonMSData.UseVisualStyleBackColor = true;
            this.buttonMSData.CheckedChanged += new System.EventHandler(this.DataTypeCheckedChanged);
            // 
            // panelExportScanOptions
            // 
            this.panelExportScanOptions.Controls.Add(this.buttonMSnScans);
            this.panelExportScanOptions.Controls.Add(this.buttonMSScans);
            this.panelExportScanOptions.Controls.Add(this.buttonAllScans);
            this.panelExportScanOptions.Location = new System.Drawing.Point(6, 36);
            this.panelExportScanOptions.Name = "panelExportScanOptions";
            this.panelExportScanOptions.Size = new System.Drawing.Size(259, 25);
            this.panelExportScanOptions.TabIndex = 9;
            // 
            // buttonMSnScans
            // 
            this.buttonMSnScans.AutoSize = true;
            this.buttonMSnScans.Location = new System.Drawing.Point(160, 4);
            this.buttonMSnScans.Name = "buttonMSnScans";
            this.buttonMSnScans.Size = new System.Drawing.Size(78, 17);
            this.buttonMSnScans.TabIndex = 2;
            this.buttonMSnScans.Text = "MSn scans";
            this.buttonMSnScans.UseVisualStyleBackColor = true;
            // 
            // buttonMSScans
            // 
            this.buttonMSScans.AutoSize = true;
            this.buttonMSScans.Location = new System.Drawing.Point(80, 4);
            this.buttonMSScans.Name = "buttonMSScans";
            this.buttonMSScans.Size = new System.Drawing.Size(72, 17);
            this.buttonMSScans.TabIndex = 1;
            this.buttonMSScans.Text = "MS scans";
            this.buttonMSScans.UseVisualStyleBackColor = true;
            // 
            // buttonAllScans
            // 
            this.buttonAllScans.AutoSize = true;
            this.buttonAllScans.Checked = true;
            this.buttonAllScans.Location = new System.Drawing.Point(4, 4);
            this.buttonAllScans.Name = "buttonAllScans";
            this.buttonAllScans.Size = new System.Drawing.Size(67, 17);
            this.buttonAllScans.TabIndex = 0;
            this.buttonAllScans.TabStop = true;
            this.buttonAllScans.Text = "All scans";
            this.buttonAllScans.UseVisualStyleBackColor = true;
            // 
            // panelScanRange
            // 
            this.panelScanRange.Controls.Add(this.editorEndScan);
            this.panelScanRange.Controls.Add(this.editorStartScan);
            this.panelScanRange.Controls.Add(this.labelTo);
            this.panelScanRange.Controls.Add(this.labelScanRange);
            this.panelScanRange.Location = new System.Drawing.Point(6, 63);
            this.panelScanRange.Name = "panelScanRange";
            this.panelScanRange.Size = new System.Drawing.Size(280, 25);
            this.panelScanRange.TabIndex = 10;
            // 
            // editorEndScan
            // 
            this.editorEndScan.Location = new System.Drawing.Point(185, 2);
            this.editorEndScan.Name = "editorEndScan";
            this.editorEndScan.Size = new System.Drawing.Size(90, 20);
            this.editorEndScan.TabIndex = 3;
            this.editorEndScan.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // editorStartScan
            // 
            this.editorStartScan.Location = new System.Drawing.Point(71, 2);
            this.editorStartScan.Name = "editorStartScan";
            this.editorStartScan.Size = new System.Drawing.Size(90, 20);
            this.editorStartScan.TabIndex = 1;
            this.editorStartScan.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelTo
            // 
            this.labelTo.AutoSize = true;
            this.labelTo.Location = new System.Drawing.Point(165, 5);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(16, 13);
            this.labelTo.TabIndex = 2;
            this.labelTo.Text = "to";
            this.labelTo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelScanRange
            // 
            this.labelScanRange.AutoSize = true;
            this.labelScanRange.Location = new System.Drawing.Point(3, 5);
            this.labelScanRange.Name = "labelScanRange";
            this.labelScanRange.Size = new System.Drawing.Size(65, 13);
            this.labelScanRange.TabIndex = 0;
            this.labelScanRange.Text = "Scan range:";
            this.labelScanRange.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panelChromatogram
            // 
            this.panelChromatogram.Controls.Add(this.buttonBasePeak);
            this.panelChromatogram.Controls.Add(this.buttonTIC);
            this.panelChromatogram.Controls.Add(this.checkboxChromatogram);
            this.panelChromatogram.Location = new System.Drawing.Point(6, 91);
            this.panelChromatogram.Name = "panelChromatogram";
            this.panelChromatogram.Size = new System.Drawing.Size(369, 25);
            this.panelChromatogram.TabIndex = 11;
            // 
            // buttonBasePeak
            // 
            this.buttonBasePeak.AutoSize = true;
            this.buttonBasePeak.Location = new System.Drawing.Point(288, 4);
            this.buttonBasePeak.Name = "buttonBasePeak";
            this.buttonBasePeak.Size = new System.Drawing.Size(76, 17);
            this.buttonBasePeak.TabIndex = 12;
            this.buttonBasePeak.Text = "Base peak";
            this.buttonBasePeak.UseVisualStyleBackColor = true;
            // 
            // buttonTIC
            // 
            this.buttonTIC.AutoSize = true;
            this.buttonTIC.Checked = true;
            this.buttonTIC.Location = new System.Drawing.Point(238, 4);
            this.buttonTIC.Name = "buttonTIC";
            this.buttonTIC.Size = new System.Drawing.Size(42, 17);
            this.buttonTIC.TabIndex = 11;
            this.buttonTIC.TabStop = true;
            this.buttonTIC.Text = "TIC";
            this.buttonTIC.UseVisualStyleBackColor = true;
            // 
            // checkboxChromatogram
            // 
            this.checkboxChromatogram.AutoSize = true;
            this.checkboxChromatogram.Location = new System.Drawing.Point(4, 4);
            this.checkboxChromatogram.Name = "checkboxChromatogram";
            this.checkboxChromatogram.Size = new System.Drawing.Size(225, 17);
            this.checkboxChromatogram.TabIndex = 10;
            this.checkboxChromatogram.Text = "Include the chromatogram in the mzML file";
            this.checkboxChromatogram.UseVisualStyleBackColor = true;
            this.checkboxChromatogram.CheckedChanged += new System.EventHandler(this.ChromatogramCheckedChanged);
            // 
            // checkboxThermoSection
            // 
            this.checkboxThermoSection.AutoSize = true;
            this.checkboxThermoSection.Location = new System.Drawing.Point(10, 115);
            this.checkboxThermoSection.Name = "checkboxThermoSection";
            this.checkboxThermoSection.Size = new System.Drawing.Size(277, 17);
            this.checkboxThermoSection.TabIndex = 11;
            this.checkboxThermoSection.Text = "Include the Northwind Instruments section in the mzML file";
            this.checkboxThermoSection.UseVisualStyleBackColor = true;
            this.checkboxThermoSection.CheckedChanged += new System.EventHandler(this.ThermoSectionCheckedChanged);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(538, 205);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 23);
            this.addButton.TabIndex = 10;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.ClickAddButton);
            // 
            // textOutputFile
            // 
            this.textOutputFile.Location = new System.Drawing.Point(92, 65);
            this.textOutputFile.Name = "textOutputFile";
            this.textOutputFile.Size = new System.Drawing.Size(575, 20);
            this.textOutputFile.TabIndex = 6;
            // 
            // textInputFile
            // 
            this.textInputFile.Location = new System.Drawing.Point(92, 41);
            this.textInputFile.Name = "textInputFile";
            this.textInputFile.Size = new System.Drawing.Size(575, 20);
            this.textInputFile.TabIndex = 3;
            // 
            // buttonOutputFile
            // 
            this.buttonOutputFile.Location = new System.Drawing.Point(670, 64);
            this.buttonOutputFile.Name = "buttonOutputFile";
            this.buttonOutputFile.Size = new System.Drawing.Size(25, 23);
            this.buttonOutputFile.TabIndex = 7;
            this.buttonOutputFile.Text = "...";
            this.buttonOutputFile.UseVisualStyleBackColor = true;
            this.buttonOutputFile.Click += new System.EventHandler(this.SelectOutputFile);
            // 
            // buttonInputFile
            // 
            this.buttonInputFile.Location = new System.Drawing.Point(670, 40);
            this.buttonInputFile.Name = "buttonInputFile";
            this.buttonInputFile.Size = new System.Drawing.Size(25, 23);
            this.buttonInputFile.TabIndex = 4;
            this.buttonInputFile.Text = "...";
            this.buttonInputFile.UseVisualStyleBackColor = true;
            this.buttonInputFile.Click += new System.EventHandler(this.SelectInputFile);
            // 
            // actionsComboBox
            // 
            this.actionsComboBox.DropDownHeight = 200;
            this.actionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.actionsComboBox.FormattingEnabled = true;
            this.actionsComboBox.IntegralHeight = false;
            this.actionsComboBox.Items.AddRange(new object[] {
            "",
            "DTA(s) to SRF",
            "DTA(s) to mzML",
            "RAW files folder to mzML",
            "RAW to MGF",
            "RAW to mzML",
            "SRF to mzML",
            "mzML to DTA(s)",
            "mzML to RAW",
            "mzML to SRF",
            "Copy RAW file",
            "Copy All RAW files in folder"});
            this.actionsComboBox.Location = new System.Drawing.Point(92, 16);
            this.actionsComboBox.Name = "actionsComboBox";
            this.actionsComboBox.Size = new System.Drawing.Size(238, 21);
            this.actionsComboBox.TabIndex = 1;
            this.actionsComboBox.SelectedValueChanged += new System.EventHandler(this.SelectedValueChanged);
            // 
            // labelConversionType
            // 
            this.labelConversionType.AutoSize = true;
            this.labelConversionType.Location = new System.Drawing.Point(1, 16);
            this.labelConversionType.Name = "labelConversionType";
            this.labelConversionType.Size = new System.Drawing.Size(86, 13);
            this.labelConversionType.TabIndex = 0;
            this.labelConversionType.Text = "Conversion type:";
            this.labelConversionType.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelInputFile
            // 
            this.labelInputFile.AutoSize = true;
            this.labelInputFile.Location = new System.Drawing.Point(6, 41);
            this.labelInputFile.Name = "labelInputFile";
            this.labelInputFile.Size = new System.Drawing.Size(81, 13);
            this.labelInputFile.TabIndex = 2;
            this.labelInputFile.Text = "Input file/folder:";
            this.labelInputFile.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelOutputFile
            // 
            this.labelOutputFile.AutoSize = true;
            this.labelOutputFile.Location = new System.Drawing.Point(29, 65);
            this.labelOutputFile.Name = "labelOutputFile";
            this.labelOutputFile.Size = new System.Drawing.Size(58, 13);
            this.labelOutputFile.TabIndex = 5;
            this.labelOutputFile.Text = "Output file:";
            this.labelOutputFile.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.boxAdditionalParameters);
            this.ultraTabPageControl2.Location = new System.Drawing.Point(-10000, -10000);
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            this.ultraTabPageControl2.Size = new System.Drawing.Size(700, 235);
            // 
            // boxAdditionalParameters
            // 
            this.boxAdditionalParameters.Controls.Add(this.textSample);
            this.boxAdditionalParameters.Controls.Add(this.textContactEmail);
            this.boxAdditionalParameters.Controls.Add(this.textContactUrl);
            this.boxAdditionalParameters.Controls.Add(this.textContactAddress);
            this.boxAdditionalParameters.Controls.Add(this.textContactOrganization);
            this.boxAdditionalParameters.Controls.Add(this.textContactName);
            this.boxAdditionalParameters.Controls.Add(this.labelContactOrganization);
            this.boxAdditionalParameters.Controls.Add(this.labelSample);
            this.boxAdditionalParameters.Controls.Add(this.labelContactEmail);
            this.boxAdditionalParameters.Controls.Add(this.labelContactURL);
            this.boxAdditionalParameters.Controls.Add(this.labelContactAddress);
            this.boxAdditionalParameters.Controls.Add(this.labelContactName);
            this.boxAdditionalParameters.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.boxAdditionalParameters.Location = new System.Drawing.Point(1, 1);
            this.boxAdditionalParameters.Margin = new System.Windows.Forms.Padding(0);
            this.boxAdditionalParameters.Name = "boxAdditionalParameters";
            this.boxAdditionalParameters.Padding = new System.Windows.Forms.Padding(0);
            this.boxAdditionalParameters.Size = new System.Drawing.Size(738, 218);
            this.boxAdditionalParameters.TabIndex = 1;
            this.boxAdditionalParameters.TabStop = false;
            // 
            // textSample
            // 
            this.textSample.Location = new System.Drawing.Point(122, 136);
            this.textSample.Name = "textSample";
            this.textSample.Size = new System.Drawing.Size(495, 20);
            this.textSample.TabIndex = 11;
            // 
            // textContactEmail
            // 
            this.textContactEmail.Location = new System.Drawing.Point(122, 112);
            this.textContactEmail.Name = "textContactEmail";
            this.textContactEmail.Size = new System.Drawing.Size(495, 20);
            this.textContactEmail.TabIndex = 9;
            // 
            // textContactUrl
            // 
            this.textContactUrl.Location = new System.Drawing.Point(122, 88);
            this.textContactUrl.Name = "textContactUrl";
            this.textContactUrl.Size = new System.Drawing.Size(495, 20);
            this.textContactUrl.TabIndex = 7;
            // 
            // textContactAddress
            // 
            this.textContactAddress.Location = new System.Drawing.Point(122, 64);
            this.textContactAddress.Name = "textContactAddress";
            this.textContactAddress.Size = new System.Drawing.Size(495, 20);
            this.textContactAddress.TabIndex = 5;
            // 
            // textContactOrganization
            // 
            this.textContactOrganization.Location = new System.Drawing.Point(122, 40);
            this.textContactOrganization.Name = "textContactOrganization";
            this.textContactOrganization.Size = new System.Drawing.Size(495, 20);
            this.textContactOrganization.TabIndex = 3;
            // 
            // textContactName
            // 
            this.textContactName.Location = new System.Drawing.Point(122, 16);
            this.textContactName.Name = "textContactName";
            this.textContactName.Size = new System.Drawing.Size(495, 20);
            this.textContactName.TabIndex = 1;
            // 
            // labelContactOrganization
            // 
            this.labelContactOrganization.AutoSize = true;
            this.labelContactOrganization.Location = new System.Drawing.Point(10, 40);
            this.labelContactOrganization.Name = "labelContactOrganization";
            this.labelContactOrganization.Size = new System.Drawing.Size(107, 13);
            this.labelContactOrganization.TabIndex = 2;
            this.labelContactOrganization.Text = "Contact organization:";
            this.labelContactOrganization.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelSample
            // 
            this.labelSample.AutoSize = true;
            this.labelSample.Location = new System.Drawing.Point(72, 136);
            this.labelSample.Name = "labelSample";
            this.labelSample.Size = new System.Drawing.Size(45, 13);
            this.labelSample.TabIndex = 10;
            this.labelSample.Text = "Sample:";
            this.labelSample.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelContactEmail
            // 
            this.labelContactEmail.AutoSize = true;
            this.labelContactEmail.Location = new System.Drawing.Point(39, 112);
            this.labelContactEmail.Name = "labelContactEmail";
            this.labelContactEmail.Size = new System.Drawing.Size(78, 13);
            this.labelContactEmail.TabIndex = 8;
            this.labelContactEmail.Text = "Contact E-mail:";
            this.labelContactEmail.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelContactURL
            // 
            this.labelContactURL.AutoSize = true;
            this.labelContactURL.Location = new System.Drawing.Point(45, 88);
            this.labelContactURL.Name = "labelContactURL";
            this.labelContactURL.Size = new System.Drawing.Size(72, 13);
            this.labelContactURL.TabIndex = 6;
            this.labelContactURL.Text = "Contact URL:";
            this.labelContactURL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelContactAddress
            // 
            this.labelContactAddress.AutoSize = true;
            this.labelContactAddress.Location = new System.Drawing.Point(30, 64);
            this.labelContactAddress.Name = "labelContactAddress";
            this.labelContactAddress.Size = new System.Drawing.Size(87, 13);
            this.labelContactAddress.TabIndex = 4;
            this.labelContactAddress.Text = "Contact address:";
            this.labelContactAddress.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelContactName
            // 
            this.labelContactName.AutoSize = true;
            this.labelContactName.Location = new System.Drawing.Point(41, 16);
            this.labelContactName.Name = "labelContactName";
            this.labelContactName.Size = new System.Drawing.Size(76, 13);
            this.labelContactName.TabIndex = 0;
            this.labelContactName.Text = "Contact name:";
            this.labelContactName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // progressbarStatus
            // 
            this.progressbarStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressbarStatus.Location = new System.Drawing.Point(0, 700);
            this.progressbarStatus.MarqueeAnimationSpeed = 1;
            this.progressbarStatus.Name = "progressbarStatus";
            this.progressbarStatus.Size = new System.Drawing.Size(811, 20);
            this.progressbarStatus.Step = 1;
            this.progressbarStatus.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressbarStatus.TabIndex = 4;
            // 
            // convertButton
            // 
            this.convertButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.convertButton.Location = new System.Drawing.Point(728, 242);
            this.convertButton.Name = "convertButton";
            this.convertButton.Size = new System.Drawing.Size(75, 23);
            this.convertButton.TabIndex = 1;
            this.convertButton.Text = "Convert";
            this.convertButton.UseVisualStyleBackColor = true;
            this.convertButton.Click += new System.EventHandler(this.ConvertFile);
            // 
            // processingGrid
            // 
            this.processingGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            appearance1.BackColor = System.Drawing.SystemColors.Window;
            appearance1.BorderColor = System.Drawing.SystemColors.InactiveCaption;
            this.processingGrid.DisplayLayout.Appearance = appearance1;
            this.processingGrid.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.processingGrid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            appearance3.BackColor = System.Drawing.SystemColors.ActiveBorder;
            appearance3.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance3.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance3.BorderColor = System.Drawing.SystemColors.Window;
            this.processingGrid.DisplayLayout.GroupByBox.Appearance = appearance3;
            appearance6.ForeColor = System.Drawing.SystemColors.GrayText;
            this.processingGrid.DisplayLayout.GroupByBox.BandLabelAppearance = appearance6;
            this.processingGrid.DisplayLayout.GroupByBox.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            appearance2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            appearance2.BackColor2 = System.Drawing.SystemColors.Control;
            appearance2.BackGradientStyle = Infragistics.Win.GradientStyle.Elliptical;
            appearance2.ForeColor = System.Drawing.SystemColors.GrayText;
            this.processingGrid.DisplayLayout.GroupByBox.PromptAppearance = appearance2;
            this.processingGrid.DisplayLayout.MaxColScrollRegions = 1;
            this.processingGrid.DisplayLayout.MaxRowScrollRegions = 1;
            appearance12.BackColor = System.Drawing.SystemColors.Window;
            appearance12.ForeColor = System.Drawing.SystemColors.ControlText;
            this.processingGrid.DisplayLayout.Override.ActiveCellAppearance = appearance12;
            appearance13.BackColor = System.Drawing.SystemColors.Highlight;
            appearance13.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.processingGrid.DisplayLayout.Override.ActiveRowAppearance = appearance13;
            this.processingGrid.DisplayLayout.Override.BorderStyleCell = Infragistics.Win.UIElementBorderStyle.Dotted;
            this.processingGrid.DisplayLayout.Override.BorderStyleRow = Infragistics.Win.UIElementBorderStyle.Dotted;
            appearance14.BackColor = System.Drawing.SystemColors.Window;
            this.processingGrid.DisplayLayout.Override.CardAreaAppearance = appearance14;
            appearance15.BorderColor = System.Drawing.Color.Silver;
            appearance15.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
            this.processingGrid.DisplayLayout.Override.CellAppearance = appearance15;
            this.processingGrid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.EditAndSelectText;
            this.processingGrid.DisplayLayout.Override.CellPadding = 0;
            appearance16.BackColor = System.Drawing.SystemColors.Control;
            appearance16.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance16.BackGradientAlignment = Infragistics.Win.GradientAlignment.Element;
            appearance16.BackGradientStyle = Infragistics.Win.GradientStyle.Elliptical;
            appearance16.BorderColor = System.Drawing.SystemColors.Window;
            this.processingGrid.DisplayLayout.Override.GroupByRowAppearance = appearance16;
            appearance11.TextHAlignAsString = "Left";
            this.processingGrid.DisplayLayout.Override.HeaderAppearance = appearance11;
            this.processingGrid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.processingGrid.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.WindowsXPCommand;
            appearance17.BackColor = System.Drawing.SystemColors.Window;
            appearance17.BorderColor = System.Drawing.Color.Silver;
            this.processingGrid.DisplayLayout.Override.RowAppearance = appearance17;
            this.processingGrid.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance32.BackColor = System.Drawing.SystemColors.ControlLight;
            this.processingGrid.DisplayLayout.Override.TemplateAddRowAppearance = appearance32;
            this.processingGrid.DisplayLayout.ScrollBounds = Infragistics.Win.UltraWinGrid.ScrollBounds.ScrollToFill;
            this.processingGrid.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.processingGrid.Location = new System.Drawing.Point(5, 270);
            this.processingGrid.Name = "processingGrid";
            this.processingGrid.Size = new System.Drawing.Size(800, 235);
            this.processingGrid.TabIndex = 2;
            this.processingGrid.Text = "Processing";
            this.processingGrid.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.InitializeLayout);
            // 
            // statusTextBox
            // 
            this.statusTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusTextBox.Location = new System.Drawing.Point(6, 508);
            this.statusTextBox.Multiline = true;
            this.statusTextBox.Name = "statusTextBox";
            this.statusTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.statusTextBox.Size = new System.Drawing.Size(799, 190);
            this.statusTextBox.TabIndex = 3;
            // 
            // parametersTabControl
            // 
            this.parametersTabControl.Controls.Add(this.ultraTabSharedControlsPage1);
            this.parametersTabControl.Controls.Add(this.ultraTabPageControl1);
            this.parametersTabControl.Controls.Add(this.ultraTabPageControl2);
            this.parametersTabControl.Location = new System.Drawing.Point(6, 6);
            this.parametersTabControl.Name = "parametersTabControl";
            this.parametersTabControl.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.parametersTabControl.Size = new System.Drawing.Size(704, 261);
            this.parametersTabControl.TabIndex = 0;
            ultraTab1.TabPage = this.ultraTabPageControl1;
            ultraTab1.Text = "Parameters";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            ultraTab2.Text = "Contact Information";
            this.parametersTabControl.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2});
            // 
            // ultraTabSharedControlsPage1
            // 
            this.ultraTabSharedControlsPage1.Location = new System.Drawing.Point(-10000, -10000);
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            this.ultraTabSharedControlsPage1.Size = new System.Drawing.Size(700, 235);
            // 
            // ParametersDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(809, 721);
            this.Controls.Add(this.parametersTabControl);
            this.Controls.Add(this.statusTextBox);
            this.Controls.Add(this.processingGrid);
            this.Controls.Add(this.convertButton);
            this.Controls.Add(this.progressbarStatus);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParametersDialog";
            this.Text = "Northwind RAW File Utilities";
            this.Load += new System.EventHandler(this.LoadParametersDialog);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.boxBasicParameters.ResumeLayout(false);
            this.boxBasicParameters.PerformLayout();
            this.optionsSecondaryGroupBox.ResumeLayout(false);
            this.optionsSecondaryGroupBox.PerformLayout();
            this.optionsPrimaryGroupBox.ResumeLayout(false);
            this.optionsPrimaryGroupBox.PerformLayout();
            this.panelExportDataTypes.ResumeLayout(false);
            this.panelExportDataTypes.PerformLayout();
            this.panelExportScanOptions.ResumeLayout(false);
            this.panelExportScanOptions.PerformLayout();
            this.panelScanRange.ResumeLayout(false);
            this.panelScanRange.PerformLayout();
            this.panelChromatogram.ResumeLayout(false);
            this.panelChromatogram.PerformLayout();
            this.ultraTabPageControl2.ResumeLayout(false);
            this.boxAdditionalParameters.ResumeLayout(false);
            this.boxAdditionalParameters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.processingGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.parametersTabControl)).EndInit();
            this.parametersTabControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelConversionType;
        private System.Windows.Forms.Label labelOutputFile;
        private System.Windows.Forms.Label labelInputFile;
        private System.Windows.Forms.GroupBox boxBasicParameters;
        private System.Windows.Forms.GroupBox boxAdditionalParameters;
        private System.Windows.Forms.Label labelContactEmail;
        private System.Windows.Forms.Label labelContactURL;
        private System.Windows.Forms.Label labelContactAddress;
        private System.Windows.Forms.Label labelContactName;
        private System.Windows.Forms.Label labelSample;
        private System.Windows.Forms.ComboBox actionsComboBox;
        private System.Windows.Forms.Panel panelExportScanOptions;
        private System.Windows.Forms.RadioButton buttonMSnScans;
        private System.Windows.Forms.RadioButton buttonMSScans;
        private System.Windows.Forms.RadioButton buttonAllScans;
        private System.Windows.Forms.ProgressBar progressbarStatus;
        private System.Windows.Forms.Panel panelExportDataTypes;
        private System.Windows.Forms.RadioButton buttonPDAData;
        private System.Windows.Forms.RadioButton buttonMSData;
        private System.Windows.Forms.CheckBox checkboxChromatogram;
        private System.Windows.Forms.CheckBox checkboxThermoSection;
        private System.Windows.Forms.Label labelContactOrganization;
        private System.Windows.Forms.Panel panelChromatogram;
        private System.Windows.Forms.RadioButton buttonBasePeak;
        private System.Windows.Forms.RadioButton buttonTIC;
        private System.Windows.Forms.Panel panelScanRange;
        private System.Windows.Forms.Label labelTo;
        private System.Windows.Forms.Label labelScanRange;
        private System.Windows.Forms.RadioButton buttonUVData;
        private System.Windows.Forms.Button convertButton;
        private System.Windows.Forms.Button buttonOutputFile;
        private System.Windows.Forms.Button buttonInputFile;
        private System.Windows.Forms.TextBox textInputFile;
        private System.Windows.Forms.TextBox textOutputFile;
        private System.Windows.Forms.TextBox textSample;
        private System.Windows.Forms.TextBox textContactEmail;
        private System.Windows.Forms.TextBox textContactUrl;
        private System.Windows.Forms.TextBox textContactAddress;
        private System.Windows.Forms.TextBox textContactOrganization;
        private System.Windows.Forms.TextBox textContactName;
        private System.Windows.Forms.TextBox editorEndScan;
        private System.Windows.Forms.TextBox editorStartScan;
        private System.Windows.Forms.Button addButton;
        private Infragistics.Win.UltraWinGrid.UltraGrid processingGrid;
        private System.Windows.Forms.TextBox statusTextBox;
        private System.Windows.Forms.GroupBox optionsPrimaryGroupBox;
        private System.Windows.Forms.GroupBox optionsSecondaryGroupBox;
        private System.Windows.Forms.CheckBox profileCheckBox;
        private System.Windows.Forms.CheckBox clearHeaderCheckBox;
        private System.Windows.Forms.Button clearButton;
        
        private System.Windows.Forms.Label numberLabel;
        private System.Windows.Forms.TextBox serialNumberTextBox;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl parametersTabControl;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
    }
}
