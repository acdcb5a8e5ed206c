/*
 * Configures the absolute-mass form of the candidate search that CandidateSearchNodeBase runs, and
 * turns the node settings into three parameter forms. CreateSearchParameters feeds the search
 * engine. CreatePufSearchParameters and GetSearch are called for each pair with MS2 spectra while
 * PUF output is on; they supply the PTM list and a fresh search object that holds that pair's
 * converted results. PopulateAnalysis writes the settings into a PufAnalysis as named string
 * values. Separate code carries each setting into each form, so a changed or added setting has to
 * be handled in every form that should see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using libPUF;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing.Interfaces;
using TopDown.IO;
using TopDown.Search;
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Node that takes MS/MS spectra in and sends out proteins and PSMs, which the attributes mark
    /// as carrying a native score and decoys. It is gated by the license feature named in the first
    /// attribute.
    /// </summary>
    [LicenseFeature(Description = "ProSightPD Base license.", Feature = "ProSightPDBase_1_1", ShowIfNotAvailable = true)]
    [ConnectionPointDataContract("IncomingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ConnectionPointDataContract("OutgoingIdentifications", "http://thermo.magellan.com/owl/DataTypes/Psms",
        DataTypeAttributes = new[] { "http://thermo.magellan.com/owl/DataTypes/ScoredWithNativeScore", "http://thermo.magellan.com/owl/DataTypes/WithDecoys" })]
    [ConnectionPointDataContract("OutgoingIdentifications", "http://thermo.magellan.com/owl/DataTypes/Proteins")]
    public class CandidateAbsouluteMassSearchNode : CandidateSearchNodeBase
    {
        #region Settings properties

        // Hidden from the settings view and fixed to its default. No method in this class reads
        // it.
        [EnzymeParameter(
            Category = "1. Input Data",
            DisplayName = "Enzyme Name",
            Description = "The reagent used for protein digestion.",
            IntendedPurpose = ParameterPurpose.PeptideSearch,
            ValueRequired = true,
            IsHidden = true,
            DefaultValue = "Trypsin (Full)",
            Position = 2)]
        public EnzymeParameter Enzyme;

        // Precursor window in Da or ppm, with a range that depends on the unit: 0.01 to 1000000
        // Da, or 0.1 to 1000 ppm. All three parameter forms below carry its unit.
        [MassToleranceParameter(
            Category = "2. Absolute Mass Search",
            DisplayName = "Precursor Mass Tolerance",
            Description =
                "Specifies the tolerance that determines whether comparing an observed precursor ion mass to a theoretical precursor ion mass is considered a match.",
            IntendedPurpose = ParameterPurpose.PrecursorMassTolerance,
            Subset = "Da|ppm",
            DefaultValue = "100 Da",
            MinimumValue = "0.01 Da | 0.1 ppm",
            MaximumValue = "1000000 Da | 1000 ppm",
            Position = 3)]
        public MassToleranceParameter PrecursorSearchWindow;

        // The bounds allow only 1 to 50 ppm, and the default is 10 ppm.
        [MassToleranceParameter(
            Category = "2. Absolute Mass Search",
            DisplayName = "Fragment Mass Tolerance",
            Description =
                "Specifies the tolerance that determines whether comparing an observed fragment ion mass to a theoretical fragment ion mass is considered a match.",
            IntendedPurpose = ParameterPurpose.FragmentMassTolerance,
            Subset = "Da|ppm",
            DefaultValue = "10 ppm",
            MinimumValue = "1 ppm",
            MaximumValue = "50 ppm",
            Position = 4)]
        public MassToleranceParameter FragmentTolerance;

        // Sent to the engine as DeltaM and to the PUF analysis as delta_m.
        // CreatePufSearchParameters does not read it.
        [BooleanParameter(
            Category = "2. Absolute Mass Search",
            DisplayName = "Delta M Mode",
            Description = "A technique for identifying protein forms containing unknown PTMs. The delta m is the difference between the observed precursor mass and the theoretical precursor mass.",
            DefaultValue = "false",
            Position = 5)]
        public BooleanParameter DeltaMMode;

        // For the engine, selects ListType.All or ListType.FixedOnly. For the PUF analysis,
        // decides whether the 28 named PTMs are written.
        [BooleanParameter(
            Category = "2. Absolute Mass Search",
            DisplayName = "Include UniProt Annotated Post Translational Modifications",
            Description = "Determines whether to include PTMs and polymorphisms when you perform a database search. Note that the database must have been created from a UniProt XML/Flatfile for PTMs/polymorphisms to be returned.",
            DefaultValue = "true",
            Position = 6)]
        public BooleanParameter IncludeAllModifications;

        // Limit of 1 to 100 hits. It becomes MaxHitsPerTarget for the engine and the maximum of
        // both PUF hit criteria.
        [IntegerParameter(
            Category = "1. Input Data", 
            DisplayName = "Maximum Proteins To Return", 
            Description = "Maximum proteins returned from search per experiment.", 
            DefaultValue = "10", 
            MinimumValue = "1", 
            MaximumValue = "100", 
            Position = 10,
            IsAdvanced = true, IsHidden = false)]
        public IntegerParameter MaximumProteinsToReturn;

        #endregion Settings properties

        // The base class calls this once per PUF experiment, so each pair gets its own search
        // object for its Results.
        protected override libPUF.Search GetSearch()
        {
            return new AbsoluteMassSearch();
        }

        // Builds the PUF-side parameters that the base class passes to PufConvertUtility.Convert
        // with each pair's fragment coverages. Both mass types are fixed to monoisotopic here.
        // Both database names are the file name without its extension, so human.sqlite gives
        // human. HitCriteria takes 1 and the protein limit, with a minimum match percent of 0.1.
        protected override ISearchParameters CreatePufSearchParameters()
        {
            #region Search parameters
            // The precursor tolerance is given in the unit the setting carries and the fragment
            // tolerance, limited to ppm, as ppm.
            var p = new AbsoluteMassSearchParameters
            {
                IntactMassType = libPUF.MassType.monoisotopic,
                IntactTolerance = new libPUF.Tolerance(PrecursorSearchWindow.Value.Tolerance, PrecursorSearchWindow.Value.Unit == global::Thermo.Magellan.MassSpec.MassToleranceUnit.Ppm ? libPUF.MassUnit.ppm : libPUF.MassUnit.Da),
                FragmentTolerance = new libPUF.Tolerance(FragmentTolerance.Value.Tolerance, libPUF.MassUnit.ppm),
                FragmentMassType = libPUF.MassType.monoisotopic,
                Database = new Warehouse(System.IO.Path.GetFileNameWithoutExtension(SQliteDatabase.Value), System.IO.Path.GetFileNameWithoutExtension(SQliteDatabase.Value)),

                HitCriteria =
                     new HitCriteria(1, MaximumProteinsToReturn.Value)
                     {
                         Score = new HCScore(),
                         MinMatchesPercent = 0.1
                     },
            };

            // The threshold strings go on the HCScore created in the initializer: a value of "1",
            // where low is good, of type "expected".
            p.HitCriteria.Score.Score = "1";
            p.HitCriteria.Score.Good = "low";
            p.HitCriteria.Score.Type = "expected";
            // Reuses the fixed-modification list held by the base class.
            p.FixedModificationList = _fixedModificationList;
            // The same 28 identifiers and names appear in PopulateAnalysis, so a change here
            // belongs there too. This list is set whatever IncludeAllModifications holds.
            p.PTMList = new PTMList
                {
                    {"phosphoadenosine", "Phosphoadenosine"},
                    {"unassigned", "Unassigned"},
                    {"aminoacid", "Amino acid"},
                    {"dimethylation", "Dimethylation"},
                    {"cysteine_glutathione_disulfide", "L-cysteine glutathione disulfide"},
                    {"carboxylation", "Carboxylation"},
                    {"pyruvic_acid", "Pyruvic acid"},
                    {"fad", "FAD"},
                    {"palmitate", "Palmitate"},
                    {"double_oxidation", "Double oxidation"},
                    {"diacylglycerol", "Diacylglycerol"},
                    {"pyridoxal", "Pyridoxal phosphate"},
                    {"phosphopantetheine_serine", "O3-phosphopantetheine-L-serine"},
                    {"oxidation", "Oxidation"},
                    {"lipoylation", "Lipoylation"},
                    {"biotinylation", "Biotinylation"},
                    {"trimethylation", "Trimethylation"},
                    {"mureinyl_lysine", "N6-mureinyl-L-lysine"},
                    {"phosphorylation", "Phosphorylation"},
                    {"formylation", "Formylation"},
                    {"acetylation", "Acetylation"},
                    {"oxoalanine", "L-3-oxoalanine"},
                    {"dipyrrolylmethanemethyl_cys", "dipyrrolylmethanemethyl-L-cysteine"},
                    {"nitrosyl_cysteine", "S-nitrosyl-L-cysteine"},
                    {"l_cystine", "L-cystine"},
                    {"methyl_sulfide", "Methyl sulfide"},
                    {"methylation", "Methylation (mono)"},
                    {"phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine"}
                };
            #endregion Search parameters

            // Returns a new instance built from p, not p itself.
            return new AbsoluteMassSearchParameters(p);
        }

        // Records the settings as name/value strings under a fixed Id of 1 and the type
        // "absolute_mass". Tolerances go through CreateToleranceParameter. Booleans are
        // lowercased, so True becomes "true".
        protected override void PopulateAnalysis(PufAnalysis analysis, string databaseName)
        {
            analysis.Id = 1;
            analysis.Type = "absolute_mass";

            analysis.SearchParameters.Add(CreateToleranceParameter("intact_tolerance", PrecursorSearchWindow.Value));
            // Unlike CreatePufSearchParameters, the intact mass type here comes from
            // PrecursorMassType rather than being fixed to monoisotopic.
            analysis.SearchParameters.Add(new PufSearchParameter("intact_mass_type", PrecursorMassType.ToString().ToLower()));
            analysis.SearchParameters.Add(CreateToleranceParameter("fragment_tolerance", FragmentTolerance.Value));
            analysis.SearchParameters.Add(new PufSearchParameter("fragment_mass_type", "monoisotopic"));

            // When the switch is off, the analysis carries an empty PTM list.
            if (IncludeAllModifications.Value)
            {
                foreach (var kvp in new Dictionary<string, string>
                {
                    {"phosphoadenosine", "Phosphoadenosine"},
                    {"unassigned", "Unassigned"},
                    {"aminoacid", "Amino acid"},
                    {"dimethylation", "Dimethylation"},
                    {"cysteine_glutathione_disulfide", "L-cysteine glutathione disulfide"},
                    {"carboxylation", "Carboxylation"},
                    {"pyruvic_acid", "Pyruvic acid"},
                    {"fad", "FAD"},
                    {"palmitate", "Palmitate"},
                    {"double_oxidation", "Double oxidation"},
                    {"diacylglycerol", "Diacylglycerol"},
                    {"pyridoxal", "Pyridoxal phosphate"},
                    {"phosphopantetheine_serine", "O3-phosphopantetheine-L-serine"},
                    {"oxidation", "Oxidation"},
                    {"lipoylation", "Lipoylation"},
                    {"biotinylation", "Biotinylation"},
                    {"trimethylation", "Trimethylation"},
                    {"mureinyl_lysine", "N6-mureinyl-L-lysine"},
                    {"phosphorylation", "Phosphorylation"},
                    {"formylation", "Formylation"},
                    {"acetylation", "Acetylation"},
                    {"oxoalanine", "L-3-oxoalanine"},
                    {"dipyrrolylmethanemethyl_cys", "dipyrrolylmethanemethyl-L-cysteine"},
                    {"nitrosyl_cysteine", "S-nitrosyl-L-cysteine"},
                    {"l_cystine", "L-cystine"},
                    {"methyl_sulfide", "Methyl sulfide"},
                    {"methylation", "Methylation (mono)"},
                    {"phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine"}
                })
                    analysis.PtmList.Add(CreatePtmListParameter(kvp.Key, kvp.Value));
            }

            // Delta m follows the setting, while multiplexing, iTraq and disulfide below are
            // always written as "false".
            analysis.SearchParameters.Add(new PufSearchParameter("delta_m", DeltaMMode.Value.ToString().ToLower()));

            // hardcode false  :: it's the first pass search
            analysis.SearchParameters.Add(new PufSearchParameter("multiplexing", "false"));

            // Allows search to multiplex iTraq isotope ratios
            analysis.SearchParameters.Add(new PufSearchParameter("iTraq", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("disulfide", "false"));
            // Display name and internal name both take databaseName unchanged.
            analysis.Database = new PufDatabase { DisplayName = databaseName, InternalName = databaseName };
            // The hit maximum follows the setting. minimum_matches_num is fixed at 1, while the
            // engine's MinimumMatchingFragments is 4.
            analysis.HitCriteria.Max = MaximumProteinsToReturn.Value;
            analysis.HitCriteria.Add(new PufSearchParameter("minimum_matches_num", "1"));
        }

        // Starts from the engine defaults and overrides only what this node controls. Each
        // IdentifyPeptides run calls this twice: once for the fragment tolerance and once inside
        // SearchTargets.
        protected override TopDown.SearchParameters CreateSearchParameters()
        {
            var searchParameters = TopDown.SearchParameters.GetDefaultSearchParameters();

            // Absolute-mass mode with no decoy or biomarker search, whatever isDecoy the base
            // class receives.
            searchParameters.AbsoluteMass = true;
            searchParameters.RunDecoySearch = false;
            searchParameters.Biomarker = false;

            // Both tolerances keep their unit through
            // ProteomeDiscovererUtility.ConvertToTolerance.
            searchParameters.PrecursorWindowTolerance = ProteomeDiscovererUtility.ConvertToTolerance(this.PrecursorSearchWindow.Value);
            searchParameters.FragmentTolerance = ProteomeDiscovererUtility.ConvertToTolerance(this.FragmentTolerance.Value);
            // PsiModListIds starts empty under either list type.
            searchParameters.PsiModListType = this.IncludeAllModifications.Value ? TopDown.Search.ListType.All : TopDown.Search.ListType.FixedOnly;
            searchParameters.PsiModListIds = new List<int>();

            searchParameters.DeltaM = this.DeltaMMode.Value;
            searchParameters.MaxHitsPerTarget = this.MaximumProteinsToReturn.Value;
            // Hits here need 4 matching fragments, against the minimum_matches_num of 1 written to
            // the PUF analysis. Ranking by C-score is then switched off.
            searchParameters.MinimumMatchingFragments = 4;

            searchParameters.RankByCScore = false;

            return searchParameters;
        }
    }
}
