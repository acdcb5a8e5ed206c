/*
 * Turns an instrument model string into one or two instrument component records, each carrying
 * analyzer, detector and accession data, and collects them in the Instrument list. Callers first
 * set the ionization, source and optional PDA or UV detector properties. BuildInstrumentList reads
 * those properties into each component as it builds it, so later assignments to them do not reach
 * components already built. The method picks a branch by exact string comparison on the model, and
 * for a plain "LTQ" also on the name and the FTMS flag. Each branch fills the component, calls
 * AddDetectors, counts components, and records the last component's InstrumentId; any branch that
 * builds an FT-ICR or orbitrap analyzer also sets CheckForAccuratePrecursor.
 */
using System.Collections.Generic;

using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.PSIFile
{
    public class InstrumentConfiguration
    {
        #region Constructors

        /// <summary>
        /// Starts every text property as an empty string instead of null, so a component built
        /// before the caller sets them carries empty text. The two extra detectors start as new
        /// Detector objects, and AddDetectors appends them only once their Name is non-empty.
        /// </summary>
        public InstrumentConfiguration()
        {
            Ionization = string.Empty;
            IonizationAccession = string.Empty;
            InstrumentId = string.Empty;
            Source = string.Empty;
            SourceAccession = string.Empty;
            // The flag starts false; after this, only the accurate-mass branches of
            // BuildInstrumentList write to it, and they only ever set it to true.
            CheckForAccuratePrecursor = false;
            // Created once here and never replaced or cleared, so BuildInstrumentList only ever
            // appends to it.
            Instrument = new List<InstrumentComponent>();
            DetectorPda = new Detector();
            DetectorUv = new Detector();
        }

        #endregion

        #region Public

        /// <summary>
        /// Because nothing in this class resets it, the flag stays true after several
        /// BuildInstrumentList calls if any one of them took an FT or orbitrap branch.
        /// </summary>
        public bool CheckForAccuratePrecursor { get; private set; }

        /// <summary>
        /// Write-only from outside; it is read only in AddDetectors, which appends it to each
        /// component built afterwards when it is non-null with a non-empty Name.
        /// </summary>
        public Detector DetectorPda { private get; set; }

        /// <summary>
        /// Follows the same rule as DetectorPda; when both qualify, the PDA detector is appended
        /// before the UV one, and both come after the analyzer's own detector.
        /// </summary>
        public Detector DetectorUv { private get; set; }

        /// <summary>
        /// Repeated BuildInstrumentList calls accumulate entries here. A two-analyzer instrument
        /// adds two entries in order, the trap component first and the FT or orbitrap component
        /// second.
        /// </summary>
        public List<InstrumentComponent> Instrument { get; }

        /// <summary>
        /// Overwritten by each BuildInstrumentList call with the InstrumentId of the last component
        /// added, so for a hybrid it names the FT or orbitrap part, not the trap.
        /// </summary>
        public string InstrumentId { private get; set; }

        /// <summary>
        /// Read into each component's Ionization at build time, so it must be assigned before
        /// BuildInstrumentList to appear in the output.
        /// </summary>
        public string Ionization { private get; set; }

        /// <summary>
        /// Travels with Ionization; each branch copies both into the component together.
        /// </summary>
        public string IonizationAccession { private get; set; }

        /// <summary>
        /// Read into each component's Source at build time, together with SourceAccession.
        /// </summary>
        public string Source { private get; set; }

        /// <summary>
        /// Unlike the other configuration inputs, this one also has a public getter; like them, it
        /// is read into every component when that component is built.
        /// </summary>
        public string SourceAccession { get; set; }

        /// <summary>
        /// The name is consulted only when model is exactly "LTQ", and containsFtms only when it is
        /// "LTQ" and the name is none of the three FT names. Matching is exact and case-sensitive,
        /// so a model with other spacing or case, or a null model, reaches the final LCQ Classic
        /// fallback. Each branch calls AddDetectors before computing ComponentCount, because that
        /// count reads Detectors.Count. Example: "LTQ Orbitrap XL" adds a trap component, then an
        /// orbitrap component with InstrumentId "LTQ Orbitrap XL", which also becomes this object's
        /// InstrumentId.
        /// </summary>
        public void BuildInstrumentList(string model, string name, string serialNumber, bool containsFtms)
        {
            // These five LCQ names share one quadrupole ion trap component; only the InstrumentId
            // and accession pair chosen below differs between them.
            if (model == "LCQ" || model == "LCQ Deca" || model == "LCQ Deca XP" || model == "LCQ Duo"
                || model == "LCQ Advantage")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000082";
                // Ionization, source and serial number are taken from the configuration and the
                // argument for every component, regardless of branch.
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // The specific names are tested first, so the final else here is reached only by
                // the bare model "LCQ".
                if (model == "LCQ Advantage")
                {
                    instrumentComponent.InstrumentId = "LCQ Advantage";
                    instrumentComponent.InstrumentAccession = "MS:1000167";
                }
                else if (model == "LCQ Duo")
                {
                    instrumentComponent.InstrumentId = "LCQ Advantage";
                    instrumentComponent.InstrumentAccession = "MS:1000167";
                }
                else if (model == "LCQ Deca XP")
                {
                    instrumentComponent.InstrumentId = "LCQ Deca XP Plus";
                    instrumentComponent.InstrumentAccession = "MS:1000169";
                }
                else if (model == "LCQ Deca")
                {
                    instrumentComponent.InstrumentId = "LCQ Deca";
                    instrumentComponent.InstrumentAccession = "MS:1000554";
                }
                else
                {
                    // Bare "LCQ" gets the same identity as the unrecognised-model fallback at the
                    // end of the method.
                    instrumentComponent.InstrumentId = "LCQ Classic";
                    instrumentComponent.InstrumentAccession = "MS:1000168";
                }

                // Must run before the count below; with no extra detectors configured, this leaves
                // one detector, so ComponentCount becomes 2 + 1 = 3.
                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                instrumentComponent.AnalyzerCount = 1;
                // For a single-analyzer component this equals AnalyzerCount + 1 + Detectors.Count;
                // with both PDA and UV configured, Detectors.Count is 3 and ComponentCount is 5.
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                // Instrument and the configuration's InstrumentId both take the identity the
                // branch chose, not the raw model text. For example, model "LCQ Deca XP" is stored
                // as "LCQ Deca XP Plus".
                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "LCQ Fleet")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000082";
                // The stored id is upper case while the matched model text is mixed case, so an
                // equality test of InstrumentId against the model string fails here.
                instrumentComponent.InstrumentId = "LCQ FLEET";
                instrumentComponent.InstrumentAccession = "MS:1000578";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                // The analyzer count is always 1 outside the triple-quadrupole branches.
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "LTQ")
            {
                // For model "LTQ", these names select a trap plus FT-ICR pair. They are the same
                // three strings that the later LTQ-FT model branch matches on model.
                if (name == "LTQ-FT" || name == "LTQ FT" || name == "LTQ FT Ultra")
                {
                    // Only this path and the containsFtms path below set the flag; the plain LTQ
                    // path leaves any earlier value unchanged.
                    CheckForAccuratePrecursor = true;

                    var instrumentComponent = new InstrumentComponent();

                    instrumentComponent.Analyzer = "quadrupole ion trap";
                    instrumentComponent.AnalyzerAccession = "MS:1000082";
                    // The trap entry keeps the raw model text "LTQ" in Instrument, while the FT
                    // entry below stores its own InstrumentId there.
                    instrumentComponent.Instrument = model;
                    instrumentComponent.InstrumentId = "LCQ";
                    instrumentComponent.InstrumentAccession = "MS:1000447";
                    instrumentComponent.Ionization = Ionization;
                    instrumentComponent.IonizationAccession = IonizationAccession;
                    instrumentComponent.SerialNumber = serialNumber;
                    instrumentComponent.Source = Source;
                    instrumentComponent.SourceAccession = SourceAccession;

                    AddDetectors(
                        instrumentComponent, "electron multiplier",
                        "MS:1000253");
                    
                    instrumentComponent.AnalyzerCount = 1;
                    instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                    // The first component is added without touching the configuration's
                    // InstrumentId, so only the FT component decides the final InstrumentId.
                    Instrument.Add(instrumentComponent);

                    // Reusing the local variable does not affect the trap object, which is already
                    // in the list.
                    instrumentComponent = new InstrumentComponent();

                    instrumentComponent.Analyzer = "fourier transform ion cyclotron resonance mass spectrometer";
                    instrumentComponent.AnalyzerAccession = "MS:1000079";
                    instrumentComponent.Ionization = Ionization;
                    instrumentComponent.IonizationAccession = IonizationAccession;
                    instrumentComponent.SerialNumber = serialNumber;
                    instrumentComponent.Source = Source;
                    instrumentComponent.SourceAccession = SourceAccession;

                    // Only the exact name "LTQ FT Ultra" gets its own identity; "LTQ-FT" and "LTQ
                    // FT" both become "LTQ FT".
                    if (name == "LTQ FT Ultra")
                    {
                        instrumentComponent.InstrumentId = "LTQ FT Ultra";
                        instrumentComponent.InstrumentAccession = "MS:1000557";
                    }
                    else
                    {
                        instrumentComponent.InstrumentId = "LTQ FT";
                        instrumentComponent.InstrumentAccession = "MS:1000448";
                    }

                    // The FT analyzer gets an inductive detector instead of an electron
                    // multiplier. Because AddDetectors runs once per component, any configured PDA
                    // or UV detector is listed on both components of the pair.
                    AddDetectors(
                        instrumentComponent, "inductive detector",
                        "MS:1000624");
                    
                    instrumentComponent.AnalyzerCount = 1;
                    instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                    instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                    InstrumentId = instrumentComponent.InstrumentId;
                    Instrument.Add(instrumentComponent);
                }
                else
                {
                    // When the name does not identify an FT hybrid, the caller's containsFtms flag
                    // still selects the trap plus FT-ICR layout, always with the plain "LTQ FT"
                    // identity.
                    if (containsFtms)
                    {
                        CheckForAccuratePrecursor = true;

                        var instrumentComponent = new InstrumentComponent();

                        instrumentComponent.Analyzer = "quadrupole ion trap";
                        instrumentComponent.AnalyzerAccession = "MS:1000082";
                        instrumentComponent.InstrumentId = "LTQ";
                        instrumentComponent.InstrumentAccession = "MS:1000447";
                        instrumentComponent.Ionization = Ionization;
                        instrumentComponent.IonizationAccession = IonizationAccession;
                        instrumentComponent.SerialNumber = serialNumber;
                        instrumentComponent.Source = Source;
                        instrumentComponent.SourceAccession = SourceAccession;

                        AddDetectors(
                            instrumentComponent, "electron multiplier",
                            "MS:1000253");

                        instrumentComponent.AnalyzerCount = 1;
                        instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                        // As in the named-FT path, the trap entry is added first and does not
                        // update the configuration's InstrumentId.
                        Instrument.Add(instrumentComponent);

                        instrumentComponent = new InstrumentComponent();

                        instrumentComponent.Analyzer = "fourier transform ion cyclotron resonance mass spectrometer";
                        instrumentComponent.AnalyzerAccession = "MS:1000079";
                        instrumentComponent.InstrumentId = "LTQ FT";
                        instrumentComponent.InstrumentAccession = "MS:1000448";
                        instrumentComponent.Ionization = Ionization;
                        instrumentComponent.IonizationAccession = IonizationAccession;
                        instrumentComponent.SerialNumber = serialNumber;
                        instrumentComponent.Source = Source;
                        instrumentComponent.SourceAccession = SourceAccession;

                        AddDetectors(
                            instrumentComponent, "inductive detector",
                            "MS:1000624");
                        
                        instrumentComponent.AnalyzerCount = 1;
                        instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                        // Only the FT component writes the configuration's InstrumentId, so it
                        // ends as "LTQ FT".
                        instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                        InstrumentId = instrumentComponent.InstrumentId;
                        Instrument.Add(instrumentComponent);
                    }
                    else
                    {
                        // Without FTMS the LTQ is described by a single linear ion trap component,
                        // and CheckForAccuratePrecursor is not changed.
                        var instrumentComponent = new InstrumentComponent();

                        instrumentComponent.Analyzer = "linear ion trap";
                        instrumentComponent.AnalyzerAccession = "MS:1000291";
                        instrumentComponent.InstrumentId = "LTQ";
                        instrumentComponent.InstrumentAccession = "MS:1000447";
                        instrumentComponent.SerialNumber = serialNumber;
                        instrumentComponent.Ionization = Ionization;
                        instrumentComponent.IonizationAccession = IonizationAccession;
                        instrumentComponent.Source = Source;
                        instrumentComponent.SourceAccession = SourceAccession;

                        AddDetectors(
                            instrumentComponent, "electron multiplier",
                            "MS:1000253");

                        instrumentComponent.AnalyzerCount = 1;
                        instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                        instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                        InstrumentId = instrumentComponent.InstrumentId;
                        Instrument.Add(instrumentComponent);
                    }
                }
            }
            else if (model == "LTQ XL" || model == "LTQ Velos")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "linear ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000291";
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // Velos gets its own identity; the only other model that reaches this branch is
                // "LTQ XL".
                if (model == "LTQ Velos")
                {
                    instrumentComponent.InstrumentId = "LTQ Velos";
                    instrumentComponent.InstrumentAccession = "MS:1000855";
                }
                else
                {
                    instrumentComponent.InstrumentId = "LTQ XL";
                    instrumentComponent.InstrumentAccession = "MS:1000854";
                }

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                instrumentComponent.AnalyzerCount = 1;
                // With no extra detectors configured, the linear-trap branches give ComponentCount
                // 3.
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);

            }
            else if (model == "LXQ")
            {
                var instrumentComponent = new InstrumentComponent();

                // LXQ is a single linear ion trap with a fixed identity and leaves the
                // accurate-precursor flag unchanged.
                instrumentComponent.Analyzer = "linear ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000291";
                instrumentComponent.InstrumentId = "LXQ";
                instrumentComponent.InstrumentAccession = "MS:1000450";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);

            }
            else if (model == "LTQ-FT" || model == "LTQ FT" || model == "LTQ FT Ultra")
            {
                // Same trap plus FT-ICR pair as the named-FT path under "LTQ", but here the trap
                // is described as a radial ejection linear ion trap with InstrumentId "LTQ".
                CheckForAccuratePrecursor = true;

                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "radial ejection linear ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000083";
                // The trap entry keeps the matched model text in Instrument; the FT entry below
                // stores its InstrumentId there instead.
                instrumentComponent.Instrument = model;
                instrumentComponent.InstrumentId = "LTQ";
                instrumentComponent.InstrumentAccession = "MS:1000447";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                // The trap entry goes into the list before the FT entry, which keeps the
                // two-component order used by every hybrid branch.
                Instrument.Add(instrumentComponent);

                instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "fourier transform ion cyclotron resonance mass spectrometer";
                instrumentComponent.AnalyzerAccession = "MS:1000079";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // "LTQ-FT" and "LTQ FT" share the generic "LTQ FT" identity; only "LTQ FT Ultra"
                // is told apart.
                if (model == "LTQ FT Ultra")
                {
                    instrumentComponent.InstrumentId = "LTQ FT Ultra";
                    instrumentComponent.InstrumentAccession = "MS:1000557";
                }
                else
                {
                    instrumentComponent.InstrumentId = "LTQ FT";
                    instrumentComponent.InstrumentAccession = "MS:1000448";
                }

                AddDetectors(
                    instrumentComponent, "inductive detector",
                    "MS:1000624");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "LTQ-Orbitrap" || model == "LTQ Orbitrap" || model == "LTQ Orbitrap XL"
                     || model == "LTQ Orbitrap Discovery")
            {
                // The LTQ Orbitrap models build a radial ejection trap component followed by an
                // orbitrap component, and mark precursors as accurate.
                CheckForAccuratePrecursor = true;

                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "radial ejection linear ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000083";
                instrumentComponent.Instrument = model;
                instrumentComponent.InstrumentId = "LTQ";
                instrumentComponent.InstrumentAccession = "MS:1000447";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                // As with the other hybrids, only the second component, the orbitrap here, updates
                // the configuration's InstrumentId.
                Instrument.Add(instrumentComponent);

                instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "orbitrap";
                instrumentComponent.AnalyzerAccession = "MS:1000484";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // "LTQ-Orbitrap" and "LTQ Orbitrap" both fall through to the generic "LTQ
                // Orbitrap" identity in the final else.
                if (model == "LTQ Orbitrap XL")
                {
                    instrumentComponent.InstrumentId = "LTQ Orbitrap XL";
                    instrumentComponent.InstrumentAccession = "MS:1000556";
                }
                else if (model == "LTQ Orbitrap Discovery")
                {
                    instrumentComponent.InstrumentId = "LTQ Orbitrap Discovery";
                    instrumentComponent.InstrumentAccession = "MS:1000555";
                }
                else
                {
                    instrumentComponent.InstrumentId = "LTQ Orbitrap";
                    instrumentComponent.InstrumentAccession = "MS:1000449";
                }

                // The orbitrap component also receives any configured PDA and UV detectors, so
                // they appear on both entries of the pair.
                AddDetectors(
                    instrumentComponent, "inductive detector",
                    "MS:1000624");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "Exactive" || model == "Exactive Plus")
            {
                // Exactive models get a single orbitrap component with no trap entry, yet they
                // still set the accurate-precursor flag.
                CheckForAccuratePrecursor = true;

                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "orbitrap";
                instrumentComponent.AnalyzerAccession = "MS:1000484";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // The final else is reached only by plain "Exactive".
                if (model == "Exactive Plus")
                {
                    instrumentComponent.InstrumentId = "Exactive Plus";
                    instrumentComponent.InstrumentAccession = "MS:1002526";
                }
                else
                {
                    instrumentComponent.InstrumentId = "Exactive";
                    instrumentComponent.InstrumentAccession = "MS:1000649";
                }

                AddDetectors(
                    instrumentComponent, "inductive detector",
                    "MS:1000624");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "Q Exactive Orbitrap" || model == "Q Exactive Plus Orbitrap"
                                                    || model == "Q Exactive HF Orbitrap"
                                                    || model == "Q Exactive HF-X Orbitrap"
                                                    || model == "Orbitrap Exploris 480"
                                                    || model == "Orbitrap Exploris 240"
                                                    || model == "Orbitrap Exploris 120")
            {
                // Q Exactive and Exploris models each produce one orbitrap component; only the
                // identity varies between them.
                CheckForAccuratePrecursor = true;

                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "orbitrap";
                instrumentComponent.AnalyzerAccession = "MS:1000484";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // More specific names are tested before the final else, which is reached only by
                // "Q Exactive Orbitrap". For the Q Exactive names the stored id drops the trailing
                // "Orbitrap", so "Q Exactive HF Orbitrap" is stored as "Q Exactive HF".
                if (model == "Orbitrap Exploris 480")
                {
                    instrumentComponent.InstrumentId = "Orbitrap Exploris 480";
                    instrumentComponent.InstrumentAccession = "MS:1003028";
                }
                else if (model == "Orbitrap Exploris 240")
                {
                    instrumentComponent.InstrumentId = "Orbitrap Exploris 240";
                    instrumentComponent.InstrumentAccession = "MS:1003094";
                }
                else if (model == "Orbitrap Exploris 120")
                {
                    instrumentComponent.InstrumentId = "Orbitrap Exploris 120";
                    instrumentComponent.InstrumentAccession = "MS:1003095";
                }
                else if (model == "Q Exactive HF-X Orbitrap")
                {
                    instrumentComponent.InstrumentId = "Q Exactive HF-X";
                    instrumentComponent.InstrumentAccession = "MS:1002877";
                }
                else if (model == "Q Exactive HF Orbitrap")
                {
                    instrumentComponent.InstrumentId = "Q Exactive HF";
                    instrumentComponent.InstrumentAccession = "MS:1002523";
                }
                else if (model == "Q Exactive Plus Orbitrap")
                {
                    instrumentComponent.InstrumentId = "Q Exactive Plus";
                    instrumentComponent.InstrumentAccession = "MS:1002634";
                }
                else
                {
                    instrumentComponent.InstrumentId = "Q Exactive";
                    instrumentComponent.InstrumentAccession = "MS:1001911";
                }

                AddDetectors(
                    instrumentComponent, "inductive detector",
                    "MS:1000624");
                
                instrumentComponent.AnalyzerCount = 1;
                // With one extra detector configured, the single orbitrap component has two
                // detectors, so this gives ComponentCount 4.
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "Orbitrap Fusion" || model == "Orbitrap Fusion Lumos"
                                                || model == "Orbitrap Eclipse")
            {
                // The Fusion family is laid out like the LTQ Orbitrap hybrids: a radial ejection
                // trap component with the fixed LTQ identity, then an orbitrap component named
                // after the matched model.
                CheckForAccuratePrecursor = true;

                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "radial ejection linear ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000083";
                instrumentComponent.InstrumentId = "LTQ";
                instrumentComponent.InstrumentAccession = "MS:1000447";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                // The trap entry is added before the orbitrap entry and does not change the
                // configuration's InstrumentId.
                Instrument.Add(instrumentComponent);

                instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "orbitrap";
                instrumentComponent.AnalyzerAccession = "MS:1000484";
                instrumentComponent.Instrument = model;
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                // Eclipse and Fusion are tested explicitly, so the final else is reached only by
                // "Orbitrap Fusion Lumos".
                if (model == "Orbitrap Eclipse")
                {
                    instrumentComponent.InstrumentId = "Orbitrap Eclipse";
                    instrumentComponent.InstrumentAccession = "MS:1003029";
                }
                else if (model == "Orbitrap Fusion")
                {
                    instrumentComponent.InstrumentId = "Orbitrap Fusion";
                    instrumentComponent.InstrumentAccession = "MS:1002416";
                }
                else
                {
                    instrumentComponent.InstrumentId = "Orbitrap Fusion Lumos";
                    instrumentComponent.InstrumentAccession = "MS:1002732";
                }

                AddDetectors(
                    instrumentComponent, "inductive detector",
                    "MS:1000624");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                // The configuration's InstrumentId ends as the orbitrap component's model
                // identity, for example "Orbitrap Eclipse".
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "Finnigan TSQ Quantum"
                     || model == "Finnigan TSQ Quantum with Accurate Mass"
                     || model == "Finnigan TSQ Quantum with Extended Mass Range"
                     || model == "TSQ Quantum Access" || model == "TSQ Quantum Discovery"
                     || model == "TSQ Quantum Ultra" || model == "TSQ Quantum Ultra AM"
                     || model == "TSQ Quantum Vantage" || model == "TSQ Quantum Vantage Standard"
                     || model == "TSQ Quantum Vantage AM" || model == "TSQ Quantum Vantage EMR")
            {
                // All eleven Quantum variants collapse to the single "TSQ Quantum" identity, so
                // the specific variant name is not kept in the component.
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ Quantum";
                instrumentComponent.InstrumentAccession = "MS:1000119";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                // Triple-quadrupole components record three quadrupole analyzers in one entry. The
                // base count of 4 keeps ComponentCount equal to AnalyzerCount + 1 +
                // Detectors.Count; with no extra detectors, that is 4 + 1 = 5.
                instrumentComponent.AnalyzerCount = 3;
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "TSQ Quantiva")
            {
                // Quantiva, Endura, Quantis, Altis, 8000 Evo and 9000 each repeat the
                // triple-quadrupole layout with only the InstrumentId and accession changed. A
                // change to that layout therefore has to be made in each of these branches and in
                // the Quantum branch.
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ Quantiva";
                instrumentComponent.InstrumentAccession = "MS:1002418";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 3;
                // Same counts as the other triple-quadrupole branches: 3 analyzers, and a base of
                // 4 plus detectors.
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "TSQ Endura")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ Endura";
                instrumentComponent.InstrumentAccession = "MS:1002419";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 3;
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "TSQ Quantis")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ Quantis";
                instrumentComponent.InstrumentAccession = "MS:1002875";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 3;
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "TSQ Altis")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ Altis";
                instrumentComponent.InstrumentAccession = "MS:1002874";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 3;
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "TSQ 8000 Evo")
            {
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ 8000 Evo";
                instrumentComponent.InstrumentAccession = "MS:1002525";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 3;
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);
            }
            else if (model == "TSQ 9000")
            {
                // This is the last explicitly matched model; anything not caught by now, a null
                // model included, goes to the fallback below.
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole";
                instrumentComponent.AnalyzerAccession = "MS:1000081";
                instrumentComponent.InstrumentId = "TSQ 9000";
                instrumentComponent.InstrumentAccession = "MS:1002876";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");

                instrumentComponent.AnalyzerCount = 3;
                instrumentComponent.ComponentCount = 4 + instrumentComponent.Detectors.Count;

                instrumentComponent.Instrument = instrumentComponent.InstrumentId;
                InstrumentId = instrumentComponent.InstrumentId;
                Instrument.Add(instrumentComponent);

            }
             else
            {
                // Unrecognised models are recorded as an LCQ Classic quadrupole ion trap, the same
                // identity the bare "LCQ" model gets, and CheckForAccuratePrecursor is left
                // unchanged.
                var instrumentComponent = new InstrumentComponent();

                instrumentComponent.Analyzer = "quadrupole ion trap";
                instrumentComponent.AnalyzerAccession = "MS:1000082";
                // Instrument is set directly here instead of being copied from InstrumentId
                // afterwards; the stored value is the same either way.
                instrumentComponent.Instrument = "LCQ Classic";
                instrumentComponent.InstrumentId = "LCQ Classic";
                instrumentComponent.InstrumentAccession = "MS:1000168";
                instrumentComponent.Ionization = Ionization;
                instrumentComponent.IonizationAccession = IonizationAccession;
                instrumentComponent.SerialNumber = serialNumber;
                instrumentComponent.Source = Source;
                instrumentComponent.SourceAccession = SourceAccession;

                AddDetectors(
                    instrumentComponent, "electron multiplier",
                    "MS:1000253");
                
                instrumentComponent.AnalyzerCount = 1;
                instrumentComponent.ComponentCount = 2 + instrumentComponent.Detectors.Count;

                Instrument.Add(instrumentComponent);

                // InstrumentId is read after the component is added, the reverse of the other
                // branches; the order has no effect because the same object is read.
                InstrumentId = instrumentComponent.InstrumentId;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Appends the analyzer's own detector, then each qualifying extra detector in fixed order,
        /// PDA before UV, to the component's Detectors list. It only appends, so callers must count
        /// detectors after calling it. Example: with only DetectorPda given a non-empty Name, the
        /// component ends with 2 detectors.
        /// </summary>
        private void AddDetectors(
            InstrumentComponent instrumentComponent, string stringName, string stringAccession)
        {
            // A new detector object is made on every call, so each component gets its own entry
            // for the analyzer's detector.
            var detector = new Detector();

            detector.Name = stringName;
            detector.Accession = stringAccession;

            instrumentComponent.Detectors.Add(detector);

            // Skips a PDA detector that was set to null through the public setter or whose Name is
            // empty, so it adds nothing to ComponentCount.
            if (DetectorPda != null && DetectorPda.Name.Length > 0)
            {
                instrumentComponent.Detectors.Add(DetectorPda);
            }

            // Checked independently of the PDA detector, so either extra detector can be present
            // without the other.
            if (DetectorUv != null && DetectorUv.Name.Length > 0)
            {
                instrumentComponent.Detectors.Add(DetectorUv);
            }
        }

        #endregion
    }
}
