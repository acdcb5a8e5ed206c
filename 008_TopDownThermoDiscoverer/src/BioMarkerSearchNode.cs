/*
 * Configures a biomarker search node by declaring its user parameters and overriding hooks of
 * CandidateSearchNodeBase. Those hooks supply the libPUF search record, the internal search
 * parameters, the libPUF parameter object and the PUF analysis section. The no-enzyme tolerance
 * serves as the subsequence-to-precursor tolerance in the search and as the intact tolerance in
 * both PUF outputs, and the fragment tolerance is carried through with its chosen unit. The
 * maximum protein count sets the search's hits per target and the analysis maximum, while the
 * libPUF hit criteria use fixed values.
 */
using System;
using System.Collections.Generic;
using ProSightPC.Shared;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using TopDown.IO;
using TopDown.Tools;
using TopDown.Search;
using System.IO;
using libPUF;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Contains the main method to execute a ProSightPD BioMarker Search Workflow
    /// </summary>
    [ProcessingNode("f32b3ae9-ce2b-442c-b13c-6c57b5bde855", Category = "Sequence Database Search", DisplayName = "ProSightPD BioMarker Search", MainVersion = 0, MinorVersion = 7, Visible = true,
        Description = "Performs a biomarker search.")]
    [ConnectionPointDataContract("IncomingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ConnectionPointDataContract("OutgoingIdentifications", "http://thermo.magellan.com/owl/DataTypes/Psms", DataTypeAttributes = new[] { "http://thermo.magellan.com/owl/DataTypes/ScoredWithNativeScore", "http://thermo.magellan.com/owl/DataTypes/WithDecoys" })]
    [ConnectionPointDataContract("OutgoingIdentifications", "http://thermo.magellan.com/owl/DataTypes/Proteins")]
    [LicenseFeature(Feature = "ProSightPDBase_1_1", ShowIfNotAvailable = true, Description = "ProSightPD Base license.")]
    public class BioMarkerSearchNode : CandidateSearchNodeBase
    {
        #region Dynamic Parameters

        /// <summary>
        /// FastaDatabase.
        /// </summary>
        [FastaFileParameterAttribute(Category = "1. Input Data", DisplayName = "Protein Database", Description = "The sequence database to be searched.", IntendedPurpose = ParameterPurpose.FastaDatabase, ValueRequired = false, IsHidden = true, Position = 1)]
        public FastaFileParameter FastaDatabase;
        /// <summary>
        /// EnzymeName.
        /// </summary>
        [EnzymeParameterAttribute(Category = "1. Input Data", DisplayName = "Enzyme Name", Description = "The reagent used for protein digestion.", IntendedPurpose = ParameterPurpose.Enzyme, ValueRequired = false, IsHidden = true, DefaultValue = "Trypsin (Full)", Position = 2)]
        public EnzymeParameter Enzyme;

        #endregion



        #region Search Parameters

        /// <summary>
        /// The look for partial sequence mods.
        /// </summary>
        [BooleanParameterAttribute(Category = "2. Biomarker Search", DisplayName = "Include UniProt Annotated Post Translational Modifications", Description = "Determines whether to include PTMs and polymorphisms when you perform a search. Please note that setting this to true will dramatically increase search time and that the database must have been created from a UniProt XML/Flatfile for PTMs/polymorphisms to be returned.", DefaultValue = "true", Position = 8)]
        public BooleanParameter LookForPartialSequenceMods;

        // Accepts 0.01 to 1000000 Da or 0.1 to 1000 ppm, default 10 ppm; it becomes the biomarker
        // tolerance and the intact tolerance in PUF output.
        [MassToleranceParameter(Category = "2. Biomarker Search", DisplayName = "No-enzyme Precursor Mass Tolerance", Description = "Specifies the tolerance that should be used when comparing subsequence mass to observed precursors. Please note that setting this to a large tolerance will potentially dramatically increase search time with large databases.", DefaultValue = "10 ppm", Subset = "Da|ppm", MinimumValue = "0.01 Da | 0.1 ppm", MaximumValue = "1000000 Da | 1000 ppm", Position = 9)]
        public MassToleranceParameter PartialSequenceTolerance;

        // Limited to 1 to 50 ppm with a default of 10 ppm; the chosen unit is kept when written to
        // the libPUF parameters.
        [MassToleranceParameter(Category = "2. Biomarker Search", DisplayName = "Fragment Mass Tolerance", Description = "Specifies the tolerance that determines whether comparing an observed fragment ion mass to a theoretical fragment ion mass is considered a match.", IntendedPurpose = ParameterPurpose.Tolerances,
            Subset = "Da|ppm", DefaultValue = "10 ppm", MinimumValue = "1 ppm", MaximumValue = "50 ppm", Position = 10)]
        public MassToleranceParameter FragmentTolerance;

        // Between 1 and 100, default 10; used for the hits per target and the analysis maximum,
        // not for the libPUF hit criteria.
        [IntegerParameterAttribute(Category = "1. Input Data", DisplayName = "Maximum Proteins To Return", Description = "Maximum proteins returned from search per experiment.", DefaultValue = "10",
         MinimumValue = "1", MaximumValue = "100", Position = 11, IsAdvanced = true, IsHidden = false)]
        public IntegerParameter MaximumProteinsToReturn;



        #endregion

        /// <summary>
        /// Gets Search
        /// </summary>
        protected override libPUF.Search GetSearch()
        {
            // Returns a new biomarker search record on each call.
            return new BiomarkerSearch();
        }

        /// <summary>
        /// Creates the search parameters.
        /// </summary>
        /// <returns>
        /// the created parameters.
        /// </returns>
        protected override SearchParameters CreateSearchParameters()
        {
            // Starts from the defaults with biomarker mode on, absolute mass and the built-in
            // decoy run off; no precursor window tolerance is set here.
            var retObject = SearchParameters.GetDefaultSearchParameters();
            retObject.RunDecoySearch = false;
            retObject.AbsoluteMass = false;
            retObject.Biomarker = true;
            // When on, UniProt-annotated PTMs and polymorphisms are considered during the
            // biomarker search.
            retObject.BiomarkerIncludePtms = LookForPartialSequenceMods.Value;
            retObject.BiomarkerTolerance = ProteomeDiscovererUtility.ConvertToTolerance(PartialSequenceTolerance.Value);

            retObject.FragmentTolerance = ProteomeDiscovererUtility.ConvertToTolerance(FragmentTolerance.Value);

            retObject.PsiModListIds = new List<int>();
            retObject.MaxHitsPerTarget = MaximumProteinsToReturn.Value;
            // A hit needs at least 4 matching fragments.
            retObject.MinimumMatchingFragments = 4;
            retObject.RankByCScore = false;
            return retObject;
        }

        // Builds the libPUF parameter object from the converted tolerances, keeping each
        // tolerance's unit.
        protected override ISearchParameters CreatePufSearchParameters()
        {
            var retObject = new BiomarkerSearchParameters();

            Tolerance tolerance = ProteomeDiscovererUtility.ConvertToTolerance(PartialSequenceTolerance.Value);
            // The unit is chosen by comparing Unit.ToString() with "ppm"; any other unit is
            // written as Da.
            libPUF.MassUnit intractToleranceMassUnit = tolerance.Unit.ToString() == "ppm" ? libPUF.MassUnit.ppm : libPUF.MassUnit.Da;

            Tolerance fragmentTolerance = ProteomeDiscovererUtility.ConvertToTolerance(FragmentTolerance.Value);
            libPUF.MassUnit fragmentToleranceMassUnit = fragmentTolerance.Unit.ToString() == "ppm" ? libPUF.MassUnit.ppm : libPUF.MassUnit.Da;
            // Intact and fragment mass types are both fixed as monoisotopic here.
            retObject.IntactMassType = libPUF.MassType.monoisotopic;
            retObject.IntactTolerance = new libPUF.Tolerance(tolerance.Value, intractToleranceMassUnit);
            retObject.FragmentTolerance = new libPUF.Tolerance(fragmentTolerance.Value, fragmentToleranceMassUnit);
            retObject.FragmentMassType = libPUF.MassType.monoisotopic;
            // Both names come from the database file name without folder or extension.
            retObject.Database = new libPUF.Warehouse(Path.GetFileNameWithoutExtension(SQliteDatabase.Value), Path.GetFileNameWithoutExtension(SQliteDatabase.Value));

            // Hit criteria use fixed arguments 1 and 25, with an expected-value score where low is
            // good and a minimum match fraction of 0.1.
            var hitCriteria = new HitCriteria(1, 25);
            hitCriteria.Score = new HCScore();
            hitCriteria.MinMatchesPercent = .1;
            retObject.HitCriteria = hitCriteria;

            retObject.HitCriteria = hitCriteria;
            retObject.HitCriteria.Score.Score = "1";
            retObject.HitCriteria.Score.Good = "low";
            retObject.HitCriteria.Score.Type = "expected";
            retObject.FixedModificationList = _fixedModificationList;

            // The same PTM key-to-name list the absolute-mass node writes.
            retObject.PTMList = new PTMList {
                { "phosphoadenosine", "Phosphoadenosine" },
                { "unassigned", "Unassigned" },
                { "aminoacid", "Amino acid" },
                { "dimethylation", "Dimethylation" },
                { "cysteine_glutathione_disulfide", "L-cysteine glutathione disulfide" },
                { "carboxylation", "Carboxylation" },
                { "pyruvic_acid", "Pyruvic acid" },
                { "fad", "FAD" },
                { "palmitate", "Palmitate" },
                { "double_oxidation", "Double oxidation" },
                { "diacylglycerol", "Diacylglycerol" },
                { "pyridoxal", "Pyridoxal phosphate" },
                { "phosphopantetheine_serine", "O3-phosphopantetheine-L-serine" },
                { "oxidation", "Oxidation" },
                { "lipoylation", "Lipoylation" },
                { "biotinylation", "Biotinylation" },
                { "trimethylation", "Trimethylation" },
                { "mureinyl_lysine", "N6-mureinyl-L-lysine" },
                { "phosphorylation", "Phosphorylation" },
                { "formylation", "Formylation" },
                { "acetylation", "Acetylation" },
                { "oxoalanine", "L-3-oxoalanine" },
                { "dipyrrolylmethanemethyl_cys", "dipyrrolylmethanemethyl-L-cysteine" },
                { "nitrosyl_cysteine", "S-nitrosyl-L-cysteine" },
                { "l_cystine", "L-cystine" },
                { "methyl_sulfide", "Methyl sulfide" },
                { "methylation", "Methylation (mono)" },
                { "phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine" }
            };

            return retObject;
        }

        /// <summary>
        /// Fills the analysis section of the output with the biomarker search settings.
        /// </summary>
        /// <param name="analysis">The analysis.</param>
        /// <param name="databaseName">The database name.</param>
        protected override void PopulateAnalysis(PufAnalysis analysis, string databaseName)
        {
            // The analysis is always given ID 1 and type "biomarker"; the intact mass type entry
            // is written in lower case from PrecursorMassType.
            analysis.Id = 1;
            analysis.Type = "biomarker";
            analysis.SearchParameters.Add(CreateToleranceParameter("intact_tolerance", PartialSequenceTolerance.Value));
            analysis.SearchParameters.Add(new PufSearchParameter("intact_mass_type", PrecursorMassType.ToString().ToLower()));
            analysis.SearchParameters.Add(new PufSearchParameter("fragment_mass_type", "monoisotopic"));
            analysis.SearchParameters.Add(CreateToleranceParameter("fragment_tolerance", FragmentTolerance.Value));
            // Multiplexing, iTRAQ and disulfide are always written as "false".
            analysis.SearchParameters.Add(new PufSearchParameter("multiplexing", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("iTraq", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("disulfide", "false"));
            // The database name is used for both the display name and the internal name.
            analysis.Database = new PufDatabase { DisplayName = databaseName, InternalName = databaseName };
            // The maximum comes from the parameter, and the minimum number of matches is written
            // as "1".
            analysis.HitCriteria.Max = MaximumProteinsToReturn.Value;
            analysis.HitCriteria.Add(new PufSearchParameter("minimum_matches_num", "1"));
        }

    }
}
