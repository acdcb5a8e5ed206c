/*
 * Reads the command-line arguments into local settings and then does one of two things: it opens
 * the ParametersDialog window, or it runs a single file conversion from the console. With no
 * arguments, or when -use_gui is the last GUI choice, the dialog takes over and is built without
 * any of the parsed values. Otherwise the program joins or creates a console and then checks the
 * settings. It prints usage and exits when help was asked for, when no input path was given or
 * when no conversion option was given. It returns early when the input named for the chosen
 * conversion does not exist. The remaining settings are copied onto one ConvertFile instance,
 * whose Convert method is called once before a closing message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using ThermoFisher.PSIFile;

namespace ThermoFisher.CreatePSIFile
{
    /// <summary>
    /// Holds only static members: the Win32 imports used to get a console, two printing helpers
    /// that end the process, and Main.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Win32 call that gives this process a new console window of its own; Main uses it when
        /// the foreground window does not belong to a cmd process, so console output still has
        /// somewhere to appear.
        /// </summary>
        [DllImport(@"kernel32.dll")]
        extern static bool AllocConsole();

        /// <summary>
        /// Win32 call that joins the console of the process whose id is given; Main passes the id
        /// of the cmd process that owns the foreground window, so output lands in the window the
        /// user typed into.
        /// </summary>
        [DllImport(@"kernel32.dll")]
        static extern bool AttachConsole(int processId);

        /// <summary>
        /// Win32 call that detaches the process from the console it is attached to.
        /// </summary>
        [DllImport(@"kernel32.dll")]
        static extern bool FreeConsole();

        /// <summary>
        /// Win32 call that returns the handle of the window that has the foreground at the moment
        /// of the call; Main takes that window to be the one the program was started from.
        /// </summary>
        [DllImport(@"user32.dll")]
        static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Win32 call that writes the id of the process owning the given window into processId;
        /// Main ignores its return value, which is the owning thread id.
        /// </summary>
        [DllImport(@"user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr window, out int processId);

        /// <summary>
        /// Display the usage message for the program
        /// </summary>
        private static void Usage()
        {
            // The version is read from the executing assembly's metadata, so it follows whatever
            // the build stamps. Because Usage ends with Environment.Exit(0), every caller stops
            // here, and the exit code is 0 even when Usage was reached through a validation
            // failure.
            Console.WriteLine("CreatePSIFile version {0}", Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("Copyright (c) Example Instruments Corp. 2018");
            Console.WriteLine();
            // Each option listed below is matched in Main by its exact, case-sensitive spelling,
            // so renaming an option means changing both this text and the matching comparison in
            // Main.
            Console.WriteLine("ConvertPSIFile usage: [options]");
            // Uppercase one-letter options take their value glued to the letter with no space; for
            // example -DC:\runs\dta gives the folder C:\runs\dta once Main strips the first two
            // characters.
            Console.WriteLine("  options:  -Dstring                    where string specifies the DTA folder to convert");
            // The -N value is used only by -copy_srf; when it is absent, Main builds a name from
            // the -U file instead.
            Console.WriteLine("            -Nstring                    where string specifies the new SRF file to create when copying an unified search results file");
            Console.WriteLine("            -Ostring                    where string specifies the new RAW file to create when copying a RAW file");
            Console.WriteLine("            -Rstring                    where string specifies the RAW file to convert");
            Console.WriteLine("            -Ustring                    where string specifies the unified search results file");
            Console.WriteLine("            -Xstring                    where string specifies the mzML file");
            Console.WriteLine("            -Fstring                    where string specifies the folder to process");
            // The -S and -L values go through Convert.ToInt32 in Main, so only whole decimal
            // numbers in the Int32 range are accepted; any other text raises an exception that
            // ends the program.
            Console.WriteLine("            -Snumber                    where number specifies the first scan to export");
            Console.WriteLine("            -Lnumber                    where number specifies the last scan to export");
            // Lowercase word options such as this one take their value from the next separate
            // argument, which Main captures through a pending flag rather than by position.
            Console.WriteLine("            -address 'string'           the address for the operator.  Must be within double quotes and a space is needed between the command option and string");
            // -all sets the scan filter to AllScans, which is also its starting value, so it
            // changes anything only after an earlier -ms or -msn.
            Console.WriteLine("            -all                        all scans should be exported");
            Console.WriteLine("            -bpc                        writes the base peak chromatogram information to the mzML file");
            Console.WriteLine("            -clear_customer             clears the customer information when copying a RAW file");
            Console.WriteLine("            -copy_params                copies the params file stored in the SRF file to a text file");
            // The copy and conversion switches all write the same conversion setting in Main, so
            // when several are given the last one on the command line is used.
            Console.WriteLine("            -copy_folder                copies all RAW file(s) in a folder");
            Console.WriteLine("            -copy_raw                   copies a RAW file");
            Console.WriteLine("            -copy_srf                   copies an SRF file");
            // -data_dta and -data_out both write one SRF data setting, so only the later of the
            // two takes effect.
            Console.WriteLine("            -data_dta                   exports the DTA data from the SRF file");
            // -data_ms selects the starting value of the spectral data setting; -data_pda replaces
            // it, and the last of these switches wins.
            Console.WriteLine("            -data_ms                    export the MS data from the RAW file");
            Console.WriteLine("            -data_out                   exports the OUT data from the SRF file");
            Console.WriteLine("            -data_pda                   export the PDA data from the RAW file");
            Console.WriteLine("            -email 'string'             the e-mail address for the operator.  Must be within double quotes and a space is needed between the command option and string");
            // -force is handed to ConvertFile as ReplaceFile and does not change the conversion
            // chosen.
            Console.WriteLine("            -force                      replace the file if it already exists");
            Console.WriteLine("            -index                      generate the spectrum index for the mzML file");
            Console.WriteLine("            -lsid 'string'              lsid field for the mzML file.  Must be within double quotes and a space is needed between the command option and string");
            Console.WriteLine("            -ms                         ms scans should be exported");
            Console.WriteLine("            -msn                        msn scans should be exported");
            Console.WriteLine("            -mzml                       use the mzML format");
            Console.WriteLine("            -from_dta                   convert the DTA files to a mzML file");
            Console.WriteLine("            -from_dtaout                convert the DTA/OUT files to a SRF file");
            Console.WriteLine("            -from_srf                   convert the SRF file to a mzML file");
            // -nogui only restores the starting value of false, so it matters only when it comes
            // after -use_gui.
            Console.WriteLine("            -nogui                      run the application without displaying the dialog");
            Console.WriteLine("            -organization 'string'      the Organization.  Must be within double quotes and a space is needed between the command option and string");
            Console.WriteLine("            -sample 'string'            the sample name.  Must be within double quotes and a space is needed between the command option and string");
            Console.WriteLine("            -serial 'string'            the serial number.  Must be within double quotes and a space is needed between the command option and string");
            // -tic and -bpc share one chromatogram setting, so giving both keeps only the later
            // one.
            Console.WriteLine("            -tic                        writes the total ion chromatogram information to the mzML file");
            Console.WriteLine("            -to_dtaout                  convert the SRF file to DTA and OUT files");
            Console.WriteLine("            -to_dta                     convert the mzML file to DTA files");
            Console.WriteLine("            -to_mgf                     convert the RAW file to a MGF file");
            Console.WriteLine("            -to_mzml                    convert the RAW file to a mzML file");
            Console.WriteLine("            -to_raw                     convert the mzML file to a RAW file");
            Console.WriteLine("            -to_srf                     convert the mzML file to a SRF file");
            Console.WriteLine("            -url 'string'               the Url address for the operator.  Must be within double quotes and a space is needed between the command option and string");
            Console.WriteLine("            -user 'string'              the user name.  Must be within double quotes and a space is needed between the command option and string");
            Console.WriteLine("            -use_gui                    run the application and display the dialog");
            Console.WriteLine("            -version                    displays the version information for the program");
            // -write_profile is handed to ConvertFile as WritePreferredStream.
            Console.WriteLine("            -write_profile              For FTMS files write both the profile and accurate mass centroided data when copying a RAW file");
            Console.WriteLine("            -write_thermo               Write the ThermoScientific section to the mzML file");
            // Main treats any argument whose second character is H or h as a help request, so
            // -help and -h work as well as -H.
            Console.WriteLine("            -H                          display the help");
            Console.WriteLine();

            // Quit the program
            Environment.Exit(0);
        }

        /// <summary>
        /// Display the version information for the application
        /// </summary>
        private static void DisplayVersion()
        {
            // Called from the argument loop as soon as -version is seen. It therefore ends the
            // process before the remaining arguments are parsed and before any console is attached
            // or created.
            Console.WriteLine("CreatePSIFile version {0}", Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("Copyright (c) Example Instruments Corp. 2019");
            Console.WriteLine();

            // Quit the program
            Environment.Exit(0);
        }


        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the dialog. Main then works in three
        /// stages: one pass over args that fills the locals below, a branch to either the dialog or
        /// the console, and on the console path validation followed by handoff to ConvertFile.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Both settings start at "none". If no conversion switch is given, NoConversionType
            // sends the console path to the usage exit, so a conversion switch is required there.
            ChromatogramTypes chromatogramTypes = ChromatogramTypes.NoChromatogram;
            ConversionTypes conversionType = ConversionTypes.NoConversionType;
            // AllScans, MsSpectralData and AllSrfData are the values passed on when no filter
            // switch is given.
            ExportScanTypes exportScanTypes = ExportScanTypes.AllScans;
            SpectralDataTypes spectralDataTypes = SpectralDataTypes.MsSpectralData;
            SRFDataTypes srfDataTypes = SRFDataTypes.AllSrfData;
            XMLFormatTypes xmlFormatType = XMLFormatTypes.NoFormat;
            // Paths and text fields start as empty strings, not null. The later checks compare
            // them with string.Empty and read their Length, and both rely on that.
            string outputFilename = string.Empty;
            string rawFilename = string.Empty;
            string srfFilename = string.Empty;
            string address = string.Empty;
            string copiedSrfFile = string.Empty;
            string dtaFolder = string.Empty;
            string rawFileFolder = string.Empty;
            string email = string.Empty;
            string lsid = string.Empty;
            string organization = string.Empty;
            string sample = string.Empty;
            string serialNumber = string.Empty;
            string url = string.Empty;
            string user = string.Empty;
            string xmlFilename = string.Empty;
            // A scan bound stays 0 when -S or -L is absent and is passed to ConvertFile unchanged.
            int firstScan = 0;
            int lastScan = 0;
            bool clearCustomerInformation = false;
            // Starts false, so any command line with arguments runs the console path unless
            // -use_gui appears.
            bool useGui = false;
            bool writeHelp = false;
            bool writeIndex = false;
            bool enableFtmsCentroid = false;
            bool thermoScientificSection = false;
            // Each next flag is set by its word option and cleared as soon as the following
            // non-switch argument has been stored in its field.
            bool nextAddress = false;
            bool nextEmail = false;
            bool nextLsid = false;
            bool nextOrganization = false;
            bool nextSample = false;
            bool nextSerial = false;
            bool nextUrl = false;
            bool nextUser = false;
            bool replaceFile = false;

            // Did we receive at least one command line option?
            if (args.Length > 0)
            {
                // Loop over all the arguments
                foreach (string stringToExamine in args)
                {
                    // An argument counts as a switch only when its first character is '-'.
                    // Anything else is a possible value for a pending word option and is dropped
                    // when no flag is pending.
                    if (stringToExamine[0] == '-')
                    {
                        // Check for only one character
                        switch (stringToExamine[1])
                        {
                            // The switch on the second character narrows the choice to one letter
                            // group; inside each case the whole argument is compared exactly. An
                            // argument that matches nothing in its group, or whose letter has no
                            // case, is ignored without a message.
                            case 'a':

                                // address
                                if (stringToExamine == "-address")
                                {
                                    // This only marks that the next non-switch argument is the
                                    // address; the value itself is stored in the else branch
                                    // further down.
                                    nextAddress = true;
                                }

                                // all
                                else if (stringToExamine == "-all")
                                {
                                    // Overwrites any earlier -ms or -msn, because the last scan
                                    // filter switch wins.
                                    exportScanTypes = ExportScanTypes.AllScans;
                                }
                                break;

                            case 'b':

                                // bpc
                                if (stringToExamine == "-bpc")
                                {
                                    // Replaces any earlier -tic value, since both write
                                    // chromatogramTypes.
                                    chromatogramTypes = ChromatogramTypes.BasePeakChromatogram;
                                }
                                break;

                            case 'c':

                                // clear_customer
                                if (stringToExamine == "-clear_customer")
                                {
                                    // This is a standalone if, outside the chain below, because
                                    // -clear_customer modifies a copy and is not a conversion
                                    // choice of its own.
                                    clearCustomerInformation = true;
                                }

                                // copy_folder
                                if (stringToExamine == "-copy_folder")
                                {
                                    // Each copy switch overwrites conversionType, so with several
                                    // conversion switches on one command line the last one
                                    // decides.
                                    conversionType = ConversionTypes.CopyAllRawFiles;
                                }

                                // copy_raw
                                else if (stringToExamine == "-copy_raw")
                                {
                                    conversionType = ConversionTypes.CopyRawFile;
                                }

                                // copy_srf
                                else if (stringToExamine == "-copy_srf")
                                {
                                    conversionType = ConversionTypes.CopySrfConversion;
                                }

                                // copy_params
                                else if (stringToExamine == "-copy_params")
                                {
                                    conversionType = ConversionTypes.CopyParametersFile;
                                }
                                break;

                            // Length > 2 requires at least one character after -D, so a bare -D
                            // leaves the earlier folder value in place; "-DC:\runs\dta" becomes
                            // "C:\runs\dta" after Remove(0, 2).
                            case 'D':

                                // Name of dta folder
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-D"))
                                {
                                    // Get the folder name
                                    dtaFolder = stringToExamine.Remove(0, 2);
                                }
                                break;

                            case 'd':

                                // data_dta
                                if (stringToExamine == "-data_dta")
                                {
                                    // -data_dta and -data_out share srfDataTypes, so the later
                                    // switch replaces the earlier one.
                                    srfDataTypes = SRFDataTypes.DtaSrfData;
                                }

                                // data_ms
                                else if (stringToExamine == "-data_ms")
                                {
                                    spectralDataTypes = SpectralDataTypes.MsSpectralData;
                                }

                                // data_out
                                else if (stringToExamine == "-data_out")
                                {
                                    srfDataTypes = SRFDataTypes.OutSrfData;
                                }

                                // data_pda
                                else if (stringToExamine == "-data_pda")
                                {
                                    spectralDataTypes = SpectralDataTypes.PDASpectralData;
                                }

                                // data_uv
                                else if (stringToExamine == "-data_uv")
                                {
                                    // A third choice for spectralDataTypes besides MS and PDA
                                    // data; like the others it replaces any earlier choice.
                                    spectralDataTypes = SpectralDataTypes.UVSpectralData;
                                }
                                break;

                            case 'e':

                                // email
                                if (stringToExamine == "-email")
                                {
                                    // Marks the next non-switch argument as the e-mail value,
                                    // which the else branch below trims and stores.
                                    nextEmail = true;
                                }
                                break;

                            // Holds the folder used by -copy_folder, whose existence is checked
                            // later with Directory.Exists.
                            case 'F':

                                // Name of .RAW folder
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-F"))
                                {
                                    // Get the root directory
                                    rawFileFolder = stringToExamine.Remove(0, 2);
                                }
                                break;   

                            case 'f':

                                // force
                                if (stringToExamine == "-force")
                                {
                                    // A standalone if like -clear_customer, so -force never
                                    // disturbs the conversion chain that follows.
                                    replaceFile = true;
                                }

                                // from_dta
                                if (stringToExamine == "-from_dta")
                                {
                                    // For this conversion, the DTA folder given with -D is checked
                                    // with Directory.Exists before conversion.
                                    conversionType = ConversionTypes.DtaToMzmlConversion;
                                }

                                // from_dtaout
                                else if (stringToExamine == "-from_dtaout")
                                {
                                    conversionType = ConversionTypes.DtaToSrfConversion;
                                }

                                // from_srf
                                else if (stringToExamine == "-from_srf")
                                {
                                    conversionType = ConversionTypes.SrfToMzmlConversion;
                                }
                                break;

                            case 'H':
                            // Every argument beginning -H or -h lands here. The flag is acted on
                            // only after the console is set up, so the usage text reaches the
                            // console.
                            case 'h':

                                // Display the help
                                writeHelp = true;
                                break;

                            case 'i':

                                // Write the index
                                writeIndex = true;
                                // Any argument whose second character is 'i' sets this flag, so
                                // -index and every other -i spelling are treated alike.
                                break;

                            case 'L':

                                // Name of last scan
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-L"))
                                {
                                    // Get the last scan
                                    lastScan = Convert.ToInt32(stringToExamine.Remove(0, 2));
                                }
                                break;

                            case 'l':

                                // lsid
                                if (stringToExamine == "-lsid")
                                {
                                    nextLsid = true;
                                }
                                break;

                            case 'm':

                                // ms
                                if (stringToExamine == "-ms")
                                {
                                    // -ms and -msn overwrite exportScanTypes, so the last scan
                                    // filter switch on the command line is the one used.
                                    exportScanTypes = ExportScanTypes.MsScans;
                                }

                                // msn
                                else if (stringToExamine == "-msn")
                                {
                                    exportScanTypes = ExportScanTypes.MsnScans;
                                }

                                // mzml
                                else if (stringToExamine == "-mzml")
                                {
                                    // xmlFormatType stays NoFormat unless -mzml is given, and is
                                    // passed to ConvertFile either way.
                                    xmlFormatType = XMLFormatTypes.mzMLFormat;
                                }
                                break;

                            case 'N':

                                // Name of srf file output
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-N"))
                                {
                                    // Get the directory name
                                    copiedSrfFile = stringToExamine.Remove(0, 2);
                                }
                                break;

                            case 'n':

                                // nogui
                                if (stringToExamine == "-nogui")
                                {
                                    // Restores the starting value, so it only undoes a -use_gui
                                    // that came earlier.
                                    useGui = false;
                                }
                                break;

                            case 'O':

                                // Name of raw file output
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-O"))
                                {
                                    // Get the root path name
                                    outputFilename = stringToExamine.Remove(0, 2);
                                }
                                break;

                            case 'o':

                                // organization
                                if (stringToExamine == "-organization")
                                {
                                    nextOrganization = true;
                                }
                                break;

                            case 'R':

                                // Name of raw file to convert
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-R"))
                                {
                                    // Get the root directory
                                    rawFilename = stringToExamine.Remove(0, 2);
                                }
                                break;   

                            case 'S':

                                // Name of first scan
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-S"))
                                {
                                    // Get the first scan
                                    firstScan = Convert.ToInt32(stringToExamine.Remove(0, 2));
                                }
                                break;

                            case 's':

                                // sample
                                if (stringToExamine == "-sample")
                                {
                                    nextSample = true;
                                }

                                // serial
                                if (stringToExamine == "-serial")
                                {
                                    // A separate if rather than else-if, which is harmless because
                                    // "-sample" and "-serial" can never both match one argument.
                                    nextSerial = true;
                                }
                                break;

                            case 't':

                                // tic
                                if (stringToExamine == "-tic")
                                {
                                    // Replaces any earlier -bpc value.
                                    chromatogramTypes = ChromatogramTypes.TicChromatogram;
                                }

                                // These tests form several short chains rather than one. Each
                                // compares the whole argument with a different literal, so at most
                                // one of them matches any argument, and the matching one
                                // overwrites conversionType.
                                if (stringToExamine == "-to_dta")
                                {
                                    conversionType = ConversionTypes.MzmlToDtaConversion;
                                }

                                if (stringToExamine == "-to_dtaout")
                                {
                                    conversionType = ConversionTypes.SrfToDtaAndOut;
                                }

                                else if (stringToExamine == "-to_mgf")
                                {
                                    conversionType = ConversionTypes.RawToMgfConversion;
                                }

                                else if (stringToExamine == "-to_mzml")
                                {
                                    conversionType = ConversionTypes.RawToMzmlConversion;
                                }

                                if (stringToExamine == "-to_raw")
                                {
                                    conversionType = ConversionTypes.MzmlToRawConversion;
                                }

                                else if (stringToExamine == "-to_srf")
                                {
                                    conversionType = ConversionTypes.MzmlToSrfConversion;
                                }
                                break;

                            case 'U':

                                // Name of SRF file to convert
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-U"))
                                {
                                    // Get the root directory
                                    srfFilename = stringToExamine.Remove(0, 2);
                                }
                                break;

                            case 'u':

                                // url
                                if (stringToExamine == "-url")
                                {
                                    nextUrl = true;
                                }

                                // user
                                else if (stringToExamine == "-user")
                                {
                                    nextUser = true;
                                }

                                // use_gui
                                else if (stringToExamine == "-use_gui")
                                {
                                    // -use_gui and -nogui write the same flag, so whichever comes
                                    // last decides the mode.
                                    useGui = true;
                                }
                                break;

                            case 'v':

                                // version
                                if (stringToExamine == "-version")
                                {
                                    // Ends the process at once through Environment.Exit, so
                                    // nothing after -version is parsed or run.
                                    DisplayVersion();
                                }
                                break;

                            case 'w':

                                // -write_profile
                                if (stringToExamine == "-write_profile")
                                {
                                    // Passed to ConvertFile unchanged as WritePreferredStream.
                                    enableFtmsCentroid = true;
                                }

                                // -write_thermo
                                if (stringToExamine == "-write_thermo")
                                {
                                    // Passed to ConvertFile unchanged; it has no effect on
                                    // parsing.
                                    thermoScientificSection = true;
                                }
                                break;

                            case 'X':

                                // Name of mzML file to convert
                                if (stringToExamine.Length > 2 && stringToExamine.StartsWith("-X"))
                                {
                                    // Get the root directory
                                    xmlFilename = stringToExamine.Remove(0, 2);
                                }
                                break;

                        }
                    }
                    else
                    {
                        // Check the address field
                        if (nextAddress)
                        {
                            // Every pending field below is tested with its own if, so one loose
                            // argument fills every field whose flag is set. For example, with
                            // -email -user x both email and user become x.
                            address = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            address = address.Trim(new char[] { '"' });

                            // Clearing the flag means only the first non-switch argument after
                            // -address is stored; later loose arguments do not change it.
                            nextAddress = false;
                        }

                        // Check the email field
                        if (nextEmail)
                        {
                            email = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            email = email.Trim(new char[] { '"' });
                            // Same pattern as the address: store, trim quotes, then clear the flag
                            // so later loose arguments leave the e-mail alone.
                            nextEmail = false;
                        }

                        // Check the lsid field
                        if (nextLsid)
                        {
                            lsid = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            lsid = lsid.Trim(new char[] { '"' });
                            // The lsid is only stored here and is passed to ConvertFile as LsId.
                            nextLsid = false;
                        }

                        // Check the organization field
                        if (nextOrganization)
                        {
                            organization = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            organization = organization.Trim(new char[] { '"' });
                            nextOrganization = false;
                        }

                        // Check the sample field
                        if (nextSample)
                        {
                            sample = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            sample = sample.Trim(new char[] { '"' });
                            nextSample = false;
                        }

                        // Check the serial number field
                        if (nextSerial)
                        {
                            serialNumber = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            serialNumber = serialNumber.Trim(new char[] { '"' });
                            // The serial number is passed to ConvertFile as SerialNumber.
                            nextSerial = false;
                        }

                        // Check the url field
                        if (nextUrl)
                        {
                            url = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            url = url.Trim(new char[] { '"' });
                            nextUrl = false;
                        }

                        // Check the user field
                        if (nextUser)
                        {
                            user = stringToExamine;

                            // Remove the first and last characters as they are the quotes
                            user = user.Trim(new char[] { '"' });
                            // The user value later becomes ContactName on ConvertFile.
                            nextUser = false;
                        }
                    }
                }
            }
            else
            {
                // With no arguments at all, the program starts in dialog mode.
                useGui = true;
            }

            // Did we have a command line or we have just the executable name?
            if (useGui)
            {
                // Application.Run blocks until the dialog's window closes, and Main ends when it
                // returns. The dialog is created without any of the parsed settings.
                System.Windows.Forms.Application.Run(new ParametersDialog());
            }
            else
            {
                // Attach to the console of the calling command prompt or create a new one
                if (System.Environment.OSVersion.ToString().Contains("Windows"))
                {
                    IntPtr hwnd = GetForegroundWindow();
                    // procId receives the id of the process that owns the foreground window.
                    GetWindowThreadProcessId(hwnd, out var procId);
                    var parentProcess = Process.GetProcessById(procId);
                    // ProcessName has no extension, so a cmd window matches "cmd". Any other
                    // foreground owner, such as a PowerShell window, causes a new console to be
                    // created instead.
                    if (parentProcess.ProcessName == "cmd")
                    {
                        AttachConsole(parentProcess.Id);
                    }
                    else
                    {
                        AllocConsole();
                    }
                }

                // Was the display help switch set?
                if (writeHelp)
                {
                    // Help is handled before any validation. Usage exits the process, so nothing
                    // below runs when a help switch appeared anywhere on the command line.
                    Usage();
                }

                //
                // Determine if the input RAW file specified by the user exists before we try
                // to convert it to an mzML file
                //
                if (rawFilename == string.Empty && srfFilename == string.Empty && xmlFilename == string.Empty && dtaFolder == string.Empty && rawFileFolder == string.Empty)
                {
                    // At least one of the five inputs must be non-empty. This test does not look
                    // at which input the chosen conversion needs.
                    Console.WriteLine("No RAW file, SRF file, mzML file, DTA  or RAW folder name was supplied to the program");
                    Console.WriteLine();
                    Usage();
                }

                // Without a conversion switch there is nothing to do, so usage is printed and the
                // process exits.
                if (conversionType == ConversionTypes.NoConversionType)
                {
                    Console.WriteLine("No input file format option (raw/srf/mzML) was supplied to the program");
                    Console.WriteLine();
                    Usage();
                }

                // Only one branch of this chain runs, the one matching conversionType. Each check
                // runs only when the relevant path has more than one character, so an empty path
                // skips the check. A missing file or folder prints a message and returns from
                // Main. Conversion types with no branch here, such as MzmlToRawConversion and
                // SrfToDtaAndOut, pass through with no existence check.
                if (conversionType == ConversionTypes.RawToMgfConversion && rawFilename.Length > 1)
                {
                    if (!File.Exists(rawFilename))
                    {
                        Console.WriteLine("The specified RAW file ({0}) could not be found", rawFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.RawToMzmlConversion && rawFilename.Length > 1)
                {
                    if (!File.Exists(rawFilename))
                    {
                        Console.WriteLine("The specified RAW file ({0}) could not be found", rawFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.DtaToSrfConversion && dtaFolder.Length > 1)
                {
                    // DTA inputs are folders, so Directory.Exists is used here in place of
                    // File.Exists.
                    if (!Directory.Exists(dtaFolder))
                    {
                        Console.WriteLine("The specified DTA folder ({0}) could not be found", dtaFolder);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.DtaToMzmlConversion && dtaFolder.Length > 1)
                {
                    if (!Directory.Exists(dtaFolder))
                    {
                        Console.WriteLine("The specified DTA/OUT folder ({0}) could not be found", dtaFolder);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.MzmlToSrfConversion && xmlFilename.Length > 1)
                {
                    if (!File.Exists(xmlFilename))
                    {
                        Console.WriteLine("The specified mzML file ({0}) could not be found", xmlFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.MzmlToDtaConversion && xmlFilename.Length > 1)
                {
                    if (!File.Exists(xmlFilename))
                    {
                        Console.WriteLine("The specified mzML file ({0}) could not be found", xmlFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.SrfToMzmlConversion && srfFilename.Length > 1)
                {
                    if (!File.Exists(srfFilename))
                    {
                        Console.WriteLine("The specified SRF file ({0}) could not be found", srfFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.CopySrfConversion && srfFilename.Length > 1)
                {
                    if (!File.Exists(srfFilename))
                    {
                        Console.WriteLine("The specified SRF file ({0}) could not be found", srfFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.CopyParametersFile && srfFilename.Length > 1)
                {
                    if (!File.Exists(srfFilename))
                    {
                        Console.WriteLine("The specified SRF file ({0}) could not be found", srfFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.CopyRawFile && rawFilename.Length > 1)
                {
                    if (!File.Exists(rawFilename))
                    {
                        Console.WriteLine("The specified RAW file ({0}) could not be found", rawFilename);
                        Console.WriteLine();
                        return;
                    }
                }
                else if (conversionType == ConversionTypes.CopyAllRawFiles && rawFileFolder.Length > 1)
                {
                    // The copy-folder case checks the -F folder rather than a file.
                    if (!Directory.Exists(rawFileFolder))
                    {
                        Console.WriteLine("The specified RAW file folder ({0}) could not be found", rawFileFolder);
                        Console.WriteLine();
                        return;
                    }
                }

                // When copying an SRF file without a -N name, the output name is built from the
                // input name. For example, "C:\data\run1.srf" becomes "C:\data\run1", then
                // "C:\data\run1_copied.SRF".
                if (conversionType == ConversionTypes.CopySrfConversion && copiedSrfFile.Length == 0)
                {
                    if (srfFilename.Contains(".SRF"))
                    {
                        // Replace removes every occurrence, including any inside folder names, and
                        // is case-sensitive, so a ".Srf" spelling is left in place.
                        copiedSrfFile = srfFilename.Replace(".SRF", string.Empty);
                    }

                    if (srfFilename.Contains(".srf"))
                    {
                        // This starts again from srfFilename, so if a path contains both
                        // spellings, only the lowercase removal is kept.
                        copiedSrfFile = srfFilename.Replace(".srf", string.Empty);
                    }

                     // The suffix is appended even when neither spelling was found, so "run1.dat"
                     // becomes "run1.dat_copied.SRF".
                     copiedSrfFile += "_copied.SRF";
                }

                //
                // Create an instance of the ConvertFile class
                //
                ConvertFile convertFile = new ConvertFile();

                //
                // Now set the class internal variables with the user supplied data
                //
                convertFile.ChromatogramType = chromatogramTypes;
                // Every parsed setting is copied onto the ConvertFile instance before Convert is
                // called, so a new option must be assigned here as well as parsed above.
                convertFile.ConversionType = conversionType;
                convertFile.ExportScanType = exportScanTypes;
                convertFile.SpectralDataType = spectralDataTypes;
                convertFile.SrfDataType = srfDataTypes;
                convertFile.XmlFormatType = xmlFormatType;
                convertFile.DtaFolder = dtaFolder;
                convertFile.RawFileFolder = rawFileFolder;
                convertFile.OutputFilename = outputFilename;
                convertFile.RawFilename = rawFilename;
                convertFile.SrfFilename = srfFilename;
                convertFile.XmlFilename = xmlFilename;
                // The operator details from the word options are stored as contact fields; the
                // -user value goes to ContactName.
                convertFile.ContactEmail = email;
                convertFile.ContactName = user;
                convertFile.ContactOrganization = organization;
                convertFile.ContactUrl = url;
                // Holds either the -N value or the name derived above; it stays empty for
                // conversions other than -copy_srf when no -N was given.
                convertFile.CopiedSrfFile = copiedSrfFile;
                convertFile.LsId = lsid;
                convertFile.Sample = sample;
                convertFile.SerialNumber = serialNumber;
                // Scan bounds of 0 mean -S or -L was not given.
                convertFile.FirstScan = firstScan;
                convertFile.LastScan = lastScan;
                convertFile.AddThermoScientificSection = thermoScientificSection;
                convertFile.ResetCustomerInformation = clearCustomerInformation;
                convertFile.ReplaceFile = replaceFile;
                // Fixed to false on the console path whatever the arguments say.
                convertFile.UseThread = false;
                convertFile.WritePreferredStream = enableFtmsCentroid;

                // Convert is called once, after all properties are assigned. An exception it
                // throws is not caught here, so the closing message prints only when it returns
                // normally.
                convertFile.Convert();

                Console.WriteLine();
                // Printed after every conversion that returns normally; it does not report whether
                // any files were written.
                Console.WriteLine("Finished processing the file(s)!");
            }
        }
    }
}
