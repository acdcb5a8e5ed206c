/*
 * Runs one conversion between Thermo Fisher data formats (RAW, SRF, DTA folders, mzML, MGF) from
 * settings the caller puts on the object's properties. Convert works in two stages. First it
 * checks whether the destination file or folder already exists and asks, on the console or in a
 * message box, whether to replace it. Then it builds the matching converter object, copies the
 * relevant properties into it and starts the work. Converter status text and percentages come back
 * through UpdateStatusControl and UpdateProgressBarControl, which write to StatusTextBox,
 * ProgressBarControl or the console. All properties must be set before Convert is called, because
 * it reads them only once.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using ThermoFisher.PSIFile;
using System.Threading;

namespace ThermoFisher.CreatePSIFile
{
  /// <summary>
  /// Holds the options for one conversion; a new instance, or reassigned properties, is needed for
  /// each call to Convert.
  /// </summary>
  class ConvertFile
  {
    /// <summary>
    /// Empty constructor (for console use)
    /// </summary>
    public ConvertFile()
    {
      // With no parent window, no progress bar and UseUi false, prompts and status go to the
      // console; StatusTextBox, StatusLabel and RawFileFolder are left null.
      ParentWindow = null;
      ProgressBarControl = null;
      ChromatogramType = ChromatogramTypes.TicChromatogram;
      ConversionType = ConversionTypes.NoConversionType;
      ExportScanType = ExportScanTypes.AllScans;
      SpectralDataType = SpectralDataTypes.AllSpectralData;
      SrfDataType = SRFDataTypes.AllSrfData;
      XmlFormatType = XMLFormatTypes.mzMLFormat;
      ContactEmail = string.Empty;
      ContactName = string.Empty;
      ContactOrganization = string.Empty;
      ContactUrl = string.Empty;
      CopiedSrfFile = string.Empty;
      Customer = string.Empty;
      DtaFolder = string.Empty;
      LsId = string.Empty;
      OutputFilename = string.Empty;
      RawFilename = string.Empty;
      Sample = string.Empty;
      SerialNumber = string.Empty;
      SrfFilename = string.Empty;
      XmlFilename = string.Empty;
      // Both scan bounds are passed unchanged to RAWFile in the RAW to mzML branch; Convert does
      // not check or interpret them.
      FirstScan = 0;
      LastScan = 0;
      AddThermoScientificSection = false;
      ReplaceFile = false;
      ResetCustomerInformation = false;
      Selected = false;
      UseUi = false;
      // Threading is on by default, so RAW-based work runs on a background thread even for console
      // callers unless they clear this.
      UseThread = true;
      WritePreferredStream = false;
    }

    /// <summary>
    /// Conversion information
    /// </summary>
    public bool AddThermoScientificSection
    {
      // Properties with a private getter can be set from outside but are read only inside Convert
      // when it fills the converter objects.
      private get;
      set;
    }
    public ChromatogramTypes ChromatogramType
    {
      private get;
      set;
    }
    public string ContactEmail
    {
      private get;
      set;
    }
    public string ContactName
    {
      private get;
      set;
    }
    public string ContactOrganization
    {
      private get;
      set;
    }
    public string ContactUrl
    {
      get;
      set;
    }
    public ConversionTypes ConversionType
    {
      get;
      set;
    }
    public string CopiedSrfFile
    {
      private get;
      set;
    }
    public string Customer
    {
      private get;
      set;
    }
    public string DtaFolder
    {
      get;
      set;
    }
    public ExportScanTypes ExportScanType
    {
      get;
      set;
    }
    public int FirstScan
    {
      get;
      set;
    }
    public string SerialNumber
    {
      private get;
      set;
    }
    public Label StatusLabel
    {
      get;
      set;
    }
    /// <summary>
    /// Must be set when UseUi is true; otherwise status text is lost, because the
    /// NullReferenceException in UpdateStatusControl is swallowed.
    /// </summary>
    public TextBox StatusTextBox
    {
      get;
      set;
    }
    public int LastScan
    {
      get;
      set;
    }
    public string LsId
    {
      private get;
      set;
    }
    public string OutputFilename
    {
      get;
      set;
    }
    public Form ParentWindow
    {
      private get;
      set;
    }
    /// <summary>
    /// Written by both progress handlers; when it is null, percentage updates are silently dropped
    /// through the handlers' catch blocks.
    /// </summary>
    public ProgressBar ProgressBarControl
    {
      get;
      set;
    }
    public string RawFilename
    {
      get;
      set;
    }
    /// <summary>
    /// Used only by the folder-wide branches (RawFolderToMzmlConversion and CopyAllRawFiles), where
    /// it becomes the converter's DataFolder.
    /// </summary>
    public string RawFileFolder
    {
      get;
      set;
    }
    /// <summary>
    /// When true, the existing-output prompt is skipped entirely, and Convert itself leaves the
    /// existing file or folder in place.
    /// </summary>
    public bool ReplaceFile
    {
      private get;
      set;
    }
    public bool ResetCustomerInformation
    {
      private get;
      set;
    }
    public bool WritePreferredStream
    {
      private get;
      set;
    }
    public string Sample
    {
      private get;
      set;
    }
    public bool Selected
    {
      get;
      set;
    }
    public SpectralDataTypes SpectralDataType
    {
      get;
      set;
    }
    public SRFDataTypes SrfDataType
    {
      private get;
      set;
    }
    public string SrfFilename
    {
      get;
      set;
    }
    /// <summary>
    /// Only the RAWFile branches (RawToMzml, MzmlToRaw, RawFolderToMzml, CopyRawFile,
    /// CopyAllRawFiles) honour this; every other conversion runs synchronously on the caller's
    /// thread.
    /// </summary>
    public bool UseThread
    {
      private get;
      set;
    }
    /// <summary>
    /// Chooses between console prompts and message boxes in the overwrite check, and between the
    /// text box and the console for status text.
    /// </summary>
    public bool UseUi
    {
      private get;
      set;
    }
    public string XmlFilename
    {
      get;
      set;
    }
    public XMLFormatTypes XmlFormatType
    {
      private get;
      set;
    }

    /// <summary>
    /// Method call to convert the specified ThermoFisher file
    /// </summary>
    public void Convert()
    {
      // First stage: the destination checked depends on the conversion type, with XmlFilename for
      // mzML outputs, SrfFilename or CopiedSrfFile for SRF outputs, RawFilename for RAW output and
      // DtaFolder for DTA output. Every early return here cancels the whole conversion. Types not
      // listed here, such as RawToMgfConversion or CopyRawFile, get no overwrite check.
      if (ConversionType == ConversionTypes.DtaToMzmlConversion || ConversionType == ConversionTypes.RawToMzmlConversion ||
          ConversionType == ConversionTypes.SrfToMzmlConversion)
      {
        // Check to see if we need to delete the mzML file
        if (System.IO.File.Exists(XmlFilename))
        {
          // The destination file exists, so ask to replace it
          if (!ReplaceFile)
          {
            // Any answer starting with y or Y, such as "yes" or "Yep", deletes the file and
            // continues; "no", an empty line, or null at end of input returns without converting.
            if (!UseUi)
            {
              Console.Write(@"The mzML file already exists, do you want to replace it (yes|no)? ");
              string strYesNoAnswer = Console.ReadLine();
              if (strYesNoAnswer != null && (strYesNoAnswer.StartsWith("y") || strYesNoAnswer.StartsWith("Y")))
              {
                // Delete the existing mzML file
                try
                {
                  // Only IOException is caught; other failures, such as a lack of permission,
                  // propagate out of Convert.
                  System.IO.File.Delete(XmlFilename);
                }
                catch (System.IO.IOException)
                {
                  Console.Write(@"Unable to delete the mzML file, it may be in use by another program!");
                  return;
                }
              }
              else
                return;
            }
            else
            {
              // A Yes here continues without deleting the file; only No stops the conversion.
              DialogResult drAnswer = MessageBox.Show(ParentWindow, "Do you want overwrite the existing output file?", string.Empty, MessageBoxButtons.YesNo);
              if (drAnswer == DialogResult.No)
                return;
            }
          }
        }
      }
      else if (ConversionType == ConversionTypes.DtaToSrfConversion ||
        ConversionType == ConversionTypes.MzmlToSrfConversion)
      {
        // Check to see if we need to delete the SRF file
        if (System.IO.File.Exists(SrfFilename))
        {
          // The destination file exists, so ask to replace it
          if (!ReplaceFile)
          {
            if (!UseUi)
            {
              Console.Write(@"The SRF file already exists, do you want to replace it (yes|no)? ");
              string strYesNoAnswer = Console.ReadLine();
              if (strYesNoAnswer != null && (strYesNoAnswer.StartsWith("y") || strYesNoAnswer.StartsWith("Y")))
              {
                // Delete the existing SRF file
                try
                {
                  System.IO.File.Delete(SrfFilename);
                }
                catch (System.IO.IOException)
                {
                  Console.Write(@"Unable to delete the SRF file, it may be in use by another program!");
                  return;
                }
              }
              else
                return;
            }
            else
            {
              DialogResult drAnswer = MessageBox.Show(ParentWindow, "Do you want overwrite the existing output file?", string.Empty, MessageBoxButtons.YesNo);
              if (drAnswer == DialogResult.No)
                return;
            }
          }
        }
      }
      else if (ConversionType == ConversionTypes.MzmlToRawConversion)
      {
        // Check to see if we need to delete the .raw file
        if (System.IO.File.Exists(RawFilename))
        {
          // The destination file exists, so ask to replace it
          if (!ReplaceFile)
          {
            if (!UseUi)
            {
              Console.Write(@"The RAW file already exists, do you want to replace it (yes|no)? ");
              string strYesNoAnswer = Console.ReadLine();
              if (strYesNoAnswer != null && (strYesNoAnswer.StartsWith("y") || strYesNoAnswer.StartsWith("Y")))
              {
                // Delete the existing .raw file
                try
                {
                  System.IO.File.Delete(RawFilename);
                }
                catch (System.IO.IOException)
                {
                  Console.Write(@"Unable to delete the RAW file, it may be in use by another program!");
                  return;
                }
              }
              else
                return;
            }
            else
            {
              DialogResult drAnswer = MessageBox.Show(ParentWindow, "Do you want overwrite the existing output file?", string.Empty, MessageBoxButtons.YesNo);
              if (drAnswer == DialogResult.No)
                return;
              // Unlike the other UI branches, a Yes for RAW output also deletes the existing file
              // before conversion.
              try
              {
                System.IO.File.Delete(RawFilename);
              }
              catch (System.IO.IOException)
              {
                Console.Write(@"Unable to delete the RAW file, it may be in use by another program!");
                return;
              }
            }
          }
        }
      }
      else if (ConversionType == ConversionTypes.MzmlToDtaConversion || ConversionType == ConversionTypes.SrfToDtaAndOut)
      {
        // Check to see if we need to delete the DTA folder
        if (System.IO.Directory.Exists(DtaFolder))
        {
          // A console yes deletes the folder and everything in it; this Directory.Delete is not
          // wrapped in a try, so an IOException reaches the caller.
          if (!ReplaceFile)
          {
            if (!UseUi)
            {
              Console.Write(@"The DTA folder already exists, do you want to replace it (yes|no)? ");
              string yesNoAnswer = Console.ReadLine();
              if (yesNoAnswer != null && (yesNoAnswer.StartsWith("y") || yesNoAnswer.StartsWith("Y")))
              {
                // Delete the existing DTA folder
                System.IO.Directory.Delete(DtaFolder, true);
              }
              else
                return;
            }
            else
            {
              // A Yes keeps the existing folder and its contents and converts into it.
              DialogResult drAnswer = MessageBox.Show(ParentWindow, "A folder already exists with the specified name, do you want to use this folder?", string.Empty, MessageBoxButtons.YesNo);
              if (drAnswer == DialogResult.No)
                return;
            }
          }
        }
      }
      else if (ConversionType == ConversionTypes.CopySrfConversion)
      {
        // Check to see if we need to delete the SRF file
        if (System.IO.File.Exists(CopiedSrfFile))
        {
          // The destination file exists, so ask to replace it
          if (!ReplaceFile)
          {
            if (!UseUi)
            {
              Console.Write("The SRF file already exists, do you want to replace it (yes|no)? ");
              string yesNoAnswer = Console.ReadLine();
              if (yesNoAnswer != null && (yesNoAnswer.StartsWith("y") || yesNoAnswer.StartsWith("Y")))
              {
                // Delete the existing SRF file
                try
                {
                  System.IO.File.Delete(CopiedSrfFile);
                }
                catch (System.IO.IOException)
                {
                  Console.Write("Unable to delete the SRF file, it may be in use by another program!");
                  return;
                }
              }
              else
                return;
            }
            else
            {
              DialogResult drAnswer = MessageBox.Show("Do you want overwrite the existing output file?", string.Empty, MessageBoxButtons.YesNo);
              if (drAnswer == DialogResult.No)
                return;
            }
          }
        }
      }

      // Second stage: exactly one branch runs for the chosen type; NoConversionType, the
      // constructor default, matches none, so Convert then does nothing.
      if (ConversionType == ConversionTypes.RawToMzmlConversion)
      {
        // Get the options for this conversion
        RAWFile oConvert = new RAWFile
        {
          AddThermoScientificSection = AddThermoScientificSection,
          FirstScan = FirstScan,
          LastScan = LastScan,
          OutputFilename = XmlFilename,
          RawFilename = RawFilename,
          SelectedChromatogram = ChromatogramType,
          SelectedDataTypes = SpectralDataType,
          SelectedScans = ExportScanType,
          EMail = ContactEmail,
          LSId = LsId,
          Organization = ContactOrganization,
          Url = ContactUrl,
          UserName = ContactName
        };
        // The converter raises these events with status text and percentages; they are subscribed
        // before the export starts so that early messages are not missed.
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the file
        try
        {
          // Start returns once the thread is launched, and the empty loop waits until it leaves
          // the Unstarted state. Convert then returns while the export is still running, so
          // exceptions inside ExportPsiFile never reach this catch. Because the thread is a
          // background thread, the export is killed if the process exits first.
          if (UseThread)
          {
            // Start the export file process in a background thread
            Thread workerThread = new Thread(oConvert.ExportPsiFile);
            workerThread.IsBackground = true;
            workerThread.Start();
            while (workerThread.ThreadState == ThreadState.Unstarted);
          }
          else
          {
            // On the synchronous path, any exception from the export is caught below and shown in
            // a message box, even in console mode.
            oConvert.ExportPsiFile();
          }
        }
        catch (Exception se)
        {
          MessageBox.Show(se.Message, "A problem has occurred while processing the RAW file");
        }
      }
      else if (ConversionType == ConversionTypes.SrfToMzmlConversion)
      {
        // Get the options for this conversion
        SRFFile oConvert = new SRFFile
        {
          EMail = ContactEmail,
          LSId = LsId,
          Organization = ContactOrganization,
          Url = ContactUrl,
          UserName = ContactName
        };
        // The SRF, DTA and SRF import branches have no try block, so their exceptions propagate to
        // the caller of Convert.
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the file
        oConvert.ExportPsiFile(SrfFilename, XmlFilename, XmlFormatType);
      }
      else if (ConversionType == ConversionTypes.DtaToMzmlConversion)
      {
        // Get the options for this conversion
        DTAFile oConvert = new DTAFile
        {
          EMail = ContactEmail,
          LSId = LsId,
          Organization = ContactOrganization,
          Url = ContactUrl,
          UserName = ContactName
        };
        // For DTA to mzML the DTAFile export method is used, with the DTA folder as input and
        // XmlFilename as output.
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the DTA files
        oConvert.ExportDtaFiles(DtaFolder, XmlFilename, XmlFormatType);
      }
      else if (ConversionType == ConversionTypes.MzmlToDtaConversion)
      {
        // Get the options for this conversion
        DTAFile oConvert = new DTAFile
        {
          EMail = ContactEmail,
          LSId = LsId,
          Organization = ContactOrganization,
          Url = ContactUrl,
          UserName = ContactName
        };
        // The reverse direction uses ImportDtaFiles with the same argument order: folder first,
        // then the mzML file.
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the DTA files
        oConvert.ImportDtaFiles(DtaFolder, XmlFilename, XmlFormatType);
      }
      else if (ConversionType == ConversionTypes.MzmlToRawConversion)
      {
        // Only the file names and XML format are passed; the contact details and scan selections
        // are not used for this direction.
        RAWFile oConvert = new RAWFile
        {
          RawFilename = RawFilename,
          PsiFilename = XmlFilename,
          XmlFormatType = XmlFormatType
        };
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;
        try
        {
          if (UseThread)
          {
            // Start the import file process in a background thread
            Thread workerThread = new Thread(oConvert.ImportmzML);
            workerThread.IsBackground = true;
            workerThread.Start();
            while (workerThread.ThreadState == ThreadState.Unstarted);
          }
          else
          {
            oConvert.ImportmzML();
          }
        }
        catch (Exception se)
        {
          MessageBox.Show(se.Message, "A problem has occurred while processing the XML file");
        }
      }
      else if (ConversionType == ConversionTypes.MzmlToSrfConversion)
      {
        // Convert mzML to an SRF file
        SRFFile oConvert = new SRFFile();
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;
        // The SRF file name comes first and the mzML name second, the same order as in
        // ExportPsiFile but with the roles reversed.
        oConvert.ImportmzML(SrfFilename, XmlFilename, XmlFormatType);
      }
      else if (ConversionType == ConversionTypes.SrfToDtaAndOut)
      {
        // Convert SRF to DTA files
        SRFFile oConvert = new SRFFile();
        // No event handlers are attached to this branch or to the two branches after it, so they
        // report no status text or progress.
        oConvert.ExportDTAandOUTFiles(SrfFilename, DtaFolder);
      }
      else if (ConversionType == ConversionTypes.CopySrfConversion)
      {
        // Wrap/copy SRF file with specified data type
        SRFFile oConvert = new SRFFile();
        oConvert.CopyFile(SrfFilename, CopiedSrfFile, SrfDataType);
      }
      else if (ConversionType == ConversionTypes.CopyParametersFile)
      {
        // Write the SRF params file
        SRFFile oConvert = new SRFFile();
        // CopyParametersFile has no overwrite check in the first stage, so whatever
        // WriteParamsFile does with an existing file applies.
        oConvert.WriteParamsFile(SrfFilename);
      }
      else if (ConversionType == ConversionTypes.DtaToSrfConversion)
      {
        // Convert the DTA and OUT files of the folder to an SRF file
        SRFFile oConvert = new SRFFile();
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;
        oConvert.ImportDTAandOUTFiles(DtaFolder, SrfFilename);
      }
      else if (ConversionType == ConversionTypes.RawToMgfConversion)
      {
        // Write the MS/MS scans of the RAW file to an MGF file
        MGFFile oConvert = new MGFFile();
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;
        // The MGF output name comes from OutputFilename rather than XmlFilename, and it is not
        // checked for an existing file.
        oConvert.ExportMgfFile(RawFilename, OutputFilename);
      }
      else if (ConversionType == ConversionTypes.RawFolderToMzmlConversion)
      {
        // Get the options for this conversion
        RAWFile oConvert = new RAWFile
        {
          AddThermoScientificSection = AddThermoScientificSection,
          DataFolder = RawFileFolder,
          SelectedChromatogram = ChromatogramType,
          SelectedDataTypes = SpectralDataTypes.AllSpectralData,
          SelectedScans = ExportScanTypes.AllScans
        };
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the files
        try
        {
          if (UseThread)
          {
            // Start the export files process in a background thread
            Thread workerThread = new Thread(oConvert.ExportPsiFiles);
            workerThread.IsBackground = true;
            workerThread.Start();
            while (workerThread.ThreadState == ThreadState.Unstarted);
          }
          else
          {
            oConvert.ExportPsiFiles();
          }
        }
        catch (Exception se)
        {
          MessageBox.Show(se.Message, "A problem has occurred while processing the RAW file(s)");
        }
      }
      else if (ConversionType == ConversionTypes.CopyRawFile)
      {
        // Get the options for this copy
        RAWFile oConvert = new RAWFile
        {
          Customer = Customer,
          OutputFilename = OutputFilename,
          RawFilename = RawFilename,
          ResetCustomerInformation = ResetCustomerInformation,
          SelectedDataTypes = SpectralDataTypes.AllSpectralData,
          SerialNumber = SerialNumber,
          WritePreferredStream = WritePreferredStream
        };
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the file
        try
        {
          if (UseThread)
          {
            // Start the export file process in a background thread
            Thread workerThread = new Thread(oConvert.CopyRawFile);
            workerThread.IsBackground = true;
            workerThread.Start();
            while (workerThread.ThreadState == ThreadState.Unstarted);
          }
          else
          {
            oConvert.CopyRawFile();
          }
        }
        catch (Exception se)
        {
          MessageBox.Show(se.Message, "A problem has occurred while processing the RAW file");
        }
      }
      else if (ConversionType == ConversionTypes.CopyAllRawFiles)
      {
        // Get the options for this copy
        RAWFile oConvert = new RAWFile
        {
          Customer = Customer,
          DataFolder = RawFileFolder,
          ResetCustomerInformation = ResetCustomerInformation,
          SelectedDataTypes = SpectralDataTypes.AllSpectralData,
          SerialNumber = SerialNumber,
          WritePreferredStream = WritePreferredStream
        };
        oConvert.UpdateLabelHandler += UpdateStatusControl;
        oConvert.UpdateProgressHandler += UpdateProgressBarControl;

        // Convert the file
        try
        {
          if (UseThread)
          {
            // Start the export file process in a background thread
            Thread workerThread = new Thread(oConvert.CopyAllRawFiles);
            workerThread.IsBackground = true;
            workerThread.Start();
            while (workerThread.ThreadState == ThreadState.Unstarted);
          }
          else
          {
            oConvert.CopyAllRawFiles();
          }
        }
        catch (Exception se)
        {
          MessageBox.Show(se.Message, "A problem has occurred while processing the RAW file");
        }

      }
    }

    // Specify what should happen when the Elapsed event is raised.
    private void OnTimedEvent(object source, ElapsedEventArgs e)
    {
      // Runs on a thread-pool thread once, 15 seconds after completion, and clears the status text
      // and progress bar. Any exception, for example from a null control, is swallowed.
      try
      {
        StatusTextBox.Text = string.Empty;
        ProgressBarControl.Value = 0;
      }
      catch (Exception)
      {
      }
    }

    void UpdateProgressBarControl(object sender, PercentEventArgs e)
    {
      try
      {
        // Values 0 to 100 are shown directly; for example, 42 sets the bar to 42. The value 999
        // starts the delayed clear, and anything else, such as -5 or 150, is ignored.
        if (e._percent >= 0 && e._percent <= 100)
        {
          ProgressBarControl.Value = e._percent;
        }
        else if (e._percent == 999)
        {
          // Only the completion branch checks for null; in the 0 to 100 branch a null bar throws,
          // and the catch below swallows it.
          if (ProgressBarControl != null)
          {
            // process has finished. Normally we would clear/zero the progress bar
            // however, this just makes the status zero percent which is not good
            // wait 15 seconds then clear the progress and message
            var timer = new System.Timers.Timer(15000);
            // add a handler
            timer.Elapsed += OnTimedEvent;
            // do not restart timer
            timer.AutoReset = false;
            // start the timer
            timer.Enabled = true;
          }
        }
      }
      catch (Exception)
      {
      }
    }

    void UpdateStatusControl(object sender, LabelEventArgs e)
    {
      try
      {
        // Null or empty messages are dropped before the UseUi choice.
        if (!string.IsNullOrEmpty(e._text))
        {
          // Append the text to the status text box
          if (UseUi)
          {
            // Each message becomes its own line; for example, "A\r\n" plus "B" gives "A\r\nB\r\n".
            StatusTextBox.Text = StatusTextBox.Text + e._text + "\r\n";
          }
          else
          {
            // In console mode each message is written on its own line, and the text box is not
            // touched.
            Console.WriteLine(e._text);
          }
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
