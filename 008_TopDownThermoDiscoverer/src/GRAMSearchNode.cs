/*
 * Defines a search node that runs a gene restricted absolute mass search on incoming MSn spectra.
 * Its public parameter fields hold the user's settings. The overrides turn those settings into the
 * forms the sequence tag search base requests: TopDown search parameters, libPUF
 * AbsoluteMassSearchParameters, a PufAnalysis record, converted tolerances, the GRAMSearch object
 * and SQLite candidate proteoform providers. The libPUF parameters always carry a fixed list of 28
 * modifications. The analysis record carries the same 28 only when IncludeAllModifications is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using libPUF;
using log4net;
using ProSightPC.Shared;
using ProSightPC.Shared.Retriever;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using TopDown.Collections;
using TopDown.Interfaces;
using TopDown.IO;
using TopDown.SequenceTag;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// These attributes register the class as a node in the sequence database search category and
    /// require a base license feature. They declare MSn spectra as its input, and scored matches
    /// with decoys plus protein identifications as its outputs.
    /// </summary>
    [ProcessingNodeAttribute("04acedde-a849-49e2-bf14-f7e0e431269e", Category = "Sequence Database Search", DisplayName = "ProSightPD Gene Restricted Absolute Mass Search", MainVersion = 0, MinorVersion = 3, Description = "Performs an gene restricted absolute mass search.", Visible = true)]
    [LicenseFeatureAttribute(Feature = "ProSightPDBase_1_1", Description = "ProSightPD Base license.", ShowIfNotAvailable = true)]
    [ConnectionPointDataContractAttribute("IncomingSpectra",
        "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ConnectionPointDataContractAttribute("OutgoingIdentifications",
        "http://thermo.magellan.com/owl/DataTypes/Psms", DataTypeAttributes = new[] { "http://thermo.magellan.com/owl/DataTypes/ScoredWithNativeScore", "http://thermo.magellan.com/owl/DataTypes/WithDecoys" })]
    [ConnectionPointDataContractAttribute("OutgoingIdentifications",
        "http://thermo.magellan.com/owl/DataTypes/Proteins")]
    public class GRAMSearchNode : SequenceTagSearchNodeBase
    {
        // The precursor tolerance is in Da or ppm, defaults to 100 Da, and is bounded by 0.01 Da
        // to 1000000 Da or 0.1 to 1000 ppm. All three parameter builders read it.
        [MassToleranceParameterAttribute(Category = "3. Absolute Mass Search", DisplayName = "Precursor Mass Tolerance", Description = "Specifies the tolerance that determines whether comparing an observed precursor ion mass to a theoretical precursor ion mass is considered a match.", IntendedPurpose = ParameterPurpose.PrecursorMasses, Subset = "Da|ppm", DefaultValue = "100 Da", MinimumValue = "0.01 Da | 0.1 ppm", MaximumValue = "1000000 Da | 1000 ppm", Position = 10)]
        public MassToleranceParameter PrecursorSearchWindow;
        // The fragment tolerance defaults to 10 ppm, with bounds of 1 to 50 ppm.
        [MassToleranceParameterAttribute(Category = "3. Absolute Mass Search", DisplayName = "Fragment Mass Tolerance", Description = "Specifies the tolerance that determines whether comparing an observed fragment ion mass to a theoretical fragment ion mass is considered a match.", IntendedPurpose = ParameterPurpose.FragmentMasses, Subset = "Da|ppm", DefaultValue = "10 ppm", MinimumValue = "1 ppm", MaximumValue = "50 ppm", Position = 11)]
        public MassToleranceParameter FragmentTolerance;
        // This setting is passed on as DeltaM and as the lowercase delta_m analysis parameter.
        [BooleanParameterAttribute(Category = "3. Absolute Mass Search", DisplayName = "Delta M Mode", Description = "A technique for identifying protein forms containing unknown PTMs. The delta m is the difference between the observed precursor mass and the theoretical precursor mass.", DefaultValue = "false", Position = 12)]
        public BooleanParameter DeltaMMode;
        // When this is false, modifications are limited in three places. CreateSearchParameters
        // uses FixedOnly, GetOnlyBasic returns true, and PopulateAnalysis adds no PTM list.
        [BooleanParameterAttribute(Category = "3. Absolute Mass Search", DisplayName = "Include UniProt Annotated Post Translational Modifications", Description = "Determines whether to include PTMs and polymorphisms when you perform a database search. Note that the database must have been created from a UniProt XML/Flatfile for PTMs/polymorphisms to be returned.", DefaultValue = "true", Position = 13)]
        public BooleanParameter IncludeAllModifications;
        // The value ranges from 1 to 100 and defaults to 10. It is used as MaxHitsPerTarget, as
        // the libPUF hit criteria maximum and as the analysis hit maximum.
        [IntegerParameterAttribute(Category = "3. Absolute Mass Search", DisplayName = "Maximum Proteins To Return", Description = "Maximum proteins returned from search per experiment.", DefaultValue = "10", MinimumValue = "1", MaximumValue = "100", Position = 14, IsAdvanced = true, IsHidden = false)]
        public IntegerParameter MaximumProteinsToReturn;


        // Settings for the TopDown.SearchParameters path: absolute-mass mode, no decoys and no
        // biomarker search, with at least 4 matching fragments needed for a hit.
        protected override TopDown.SearchParameters CreateSearchParameters()
        {
            var parameters = TopDown.SearchParameters.GetDefaultSearchParameters();
            parameters.RunDecoySearch = false;
            parameters.AbsoluteMass = true;
            parameters.Biomarker = false;
            // Both tolerances are converted from the framework's MassTolerance into the search
            // library's Tolerance.
            parameters.PrecursorWindowTolerance = ProteomeDiscovererUtility.ConvertToTolerance(PrecursorSearchWindow.Value);
            parameters.FragmentTolerance = ProteomeDiscovererUtility.ConvertToTolerance(FragmentTolerance.Value);
            // Annotated modifications choose between All and FixedOnly, and no specific
            // modification ids are preselected.
            parameters.PsiModListType = IncludeAllModifications.Value ? Search.ListType.All : Search.ListType.FixedOnly;
            parameters.PsiModListIds = new List<int>();
            parameters.DeltaM = DeltaMMode.Value;
            parameters.MaxHitsPerTarget = MaximumProteinsToReturn.Value;
            parameters.MinimumMatchingFragments = 4;
            parameters.RankByCScore = false;

            return parameters;
        }

        // Builds the libPUF parameters; the precursor tolerance is passed in the unit the user
        // chose and the fragment tolerance, limited to ppm, in ppm.
        protected override ISearchParameters CreatePufSearchParameters()
        {

            // The Warehouse name and location both take the SQLite file name without its
            // extension; for example, proteins.db becomes proteins.
            var absoluteMassSearchParam = new AbsoluteMassSearchParameters
            {
                //Intact precursor mass
                IntactMassType = libPUF.MassType.monoisotopic,
                IntactTolerance = new libPUF.Tolerance(PrecursorSearchWindow.Value.Tolerance, PrecursorSearchWindow.Value.Unit == MassToleranceUnit.Ppm ? libPUF.MassUnit.ppm : libPUF.MassUnit.Da),
                //Fragment ion tolerance and mass type
                FragmentTolerance = new libPUF.Tolerance(FragmentTolerance.Value.Tolerance, libPUF.MassUnit.ppm),
                FragmentMassType = libPUF.MassType.monoisotopic,
                //database. Name attribute and Location must match an existing database
                Database = new Warehouse(Path.GetFileNameWithoutExtension(SQliteDatabase.Value), Path.GetFileNameWithoutExtension(SQliteDatabase.Value)),
                //exp. value stuff
                HitCriteria = new HitCriteria(1, MaximumProteinsToReturn.Value)
                {
                    Score = new HCScore(),
                    MinMatchesPercent = 0.1
                },
            };

            // The score fields are strings, set on the HCScore created in the initializer above.
            absoluteMassSearchParam.HitCriteria.Score.Score = "1";
            absoluteMassSearchParam.HitCriteria.Score.Good = "low";
            absoluteMassSearchParam.HitCriteria.Score.Type = "expected";

            // Fixed modifications come from the node's _fixedModificationList. The PTM list below
            // is filled whatever IncludeAllModifications says, whereas PopulateAnalysis checks
            // that setting.
            absoluteMassSearchParam.FixedModificationList = _fixedModificationList;
            absoluteMassSearchParam.PTMList = new libPUF.PTMList();

            absoluteMassSearchParam.PTMList.Add("phosphoadenosine", "Phosphoadenosine");
            absoluteMassSearchParam.PTMList.Add("unassigned", "Unassigned");
            absoluteMassSearchParam.PTMList.Add("aminoacid", "Amino acid");
            absoluteMassSearchParam.PTMList.Add("dimethylation", "Dimethylation");
            absoluteMassSearchParam.PTMList.Add("cysteine_glutathione_disulfide", "L-cysteine glutathione disulfide");
            absoluteMassSearchParam.PTMList.Add("carboxylation", "Carboxylation");
            absoluteMassSearchParam.PTMList.Add("pyruvic_acid", "Pyruvic acid");
            absoluteMassSearchParam.PTMList.Add("fad", "FAD");
            absoluteMassSearchParam.PTMList.Add("palmitate", "Palmitate");
            absoluteMassSearchParam.PTMList.Add("double_oxidation", "Double oxidation");
            absoluteMassSearchParam.PTMList.Add("diacylglycerol", "Diacylglycerol");
            absoluteMassSearchParam.PTMList.Add("pyridoxal", "Pyridoxal phosphate");
            absoluteMassSearchParam.PTMList.Add("phosphopantetheine_serine", "O3-phosphopantetheine-L-serine");
            absoluteMassSearchParam.PTMList.Add("oxidation", "Oxidation");
            absoluteMassSearchParam.PTMList.Add("lipoylation", "Lipoylation");
            absoluteMassSearchParam.PTMList.Add("biotinylation", "Biotinylation");
            absoluteMassSearchParam.PTMList.Add("trimethylation", "Trimethylation");
            absoluteMassSearchParam.PTMList.Add("mureinyl_lysine", "N6-mureinyl-L-lysine");
            absoluteMassSearchParam.PTMList.Add("phosphorylation", "Phosphorylation");
            absoluteMassSearchParam.PTMList.Add("formylation", "Formylation");
            absoluteMassSearchParam.PTMList.Add("acetylation", "Acetylation");
            absoluteMassSearchParam.PTMList.Add("oxoalanine", "L-3-oxoalanine");
            absoluteMassSearchParam.PTMList.Add("dipyrrolylmethanemethyl_cys", "dipyrrolylmethanemethyl-L-cysteine");
            absoluteMassSearchParam.PTMList.Add("nitrosyl_cysteine", "S-nitrosyl-L-cysteine");
            absoluteMassSearchParam.PTMList.Add("l_cystine", "L-cystine");
            absoluteMassSearchParam.PTMList.Add("methyl_sulfide", "Methyl sulfide");
            absoluteMassSearchParam.PTMList.Add("methylation", "Methylation (mono)");
            absoluteMassSearchParam.PTMList.Add("phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine");

            // The method returns a new AbsoluteMassSearchParameters built from the configured
            // instance, not the instance itself.
            return new AbsoluteMassSearchParameters(absoluteMassSearchParam);
        }

        protected override void ShowProgressToUser(int current, int total)
        {
            // Step progress is current divided by total as a double; for example, 25 of 100 gives
            // 0.25. A total of zero gives infinity or NaN rather than an exception. Total progress
            // is always reported as one input file, fully done.
            var stepProgress = (double)current / total;
            ReportSingleStepProgress(stepProgress, "Progress");
            ReportTotalProgressByInputFile(1, 1.0);
        }


        // Fills the analysis record with a fixed id of 1 and the absolute_mass type, plus
        // tolerances, mass types, optional PTMs, feature flags, the database and hit criteria.
        // Booleans and the mass type are lowercased because their ToString gives capitalised
        // names, such as True.
        protected override void PopulateAnalysis(PufAnalysis analysis, string databaseName)
        {
            analysis.Id = 1;
            analysis.Type = "absolute_mass";
            analysis.SearchParameters.Add(CreateToleranceParameter("intact_tolerance", PrecursorSearchWindow.Value));
            analysis.SearchParameters.Add(new PufSearchParameter("intact_mass_type", PrecursorMassType.ToString().ToLower()));
            analysis.SearchParameters.Add(CreateToleranceParameter("fragment_tolerance", FragmentTolerance.Value));
            analysis.SearchParameters.Add(new PufSearchParameter("fragment_mass_type", "monoisotopic"));

            if (IncludeAllModifications.Value)
            {
                // These are the same 28 key and label pairs that CreatePufSearchParameters adds.
                // The two lists match only while both are edited together.
                var commonPtms = new Dictionary<string, string>
                {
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

                foreach (var ptm in commonPtms)
                    analysis.PtmList.Add(CreatePtmListParameter(ptm.Key, ptm.Value));
            }

            analysis.SearchParameters.Add(new PufSearchParameter("delta_m", DeltaMMode.Value.ToString().ToLower()));
            // Multiplexing, iTraq and disulfide searching are always recorded as off.
            analysis.SearchParameters.Add(new PufSearchParameter("multiplexing", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("iTraq", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("disulfide", "false"));
            // The database name serves as both the display name and the internal name.
            analysis.Database = new PufDatabase { DisplayName = databaseName, InternalName = databaseName };

            // The record allows at most MaximumProteinsToReturn hits, and minimum_matches_num is
            // fixed at 1.
            analysis.HitCriteria.Max = MaximumProteinsToReturn.Value;
            analysis.HitCriteria.Add(new PufSearchParameter("minimum_matches_num", "1"));
        }

        protected override global::Thermo.Magellan.MassSpec.MassTolerance GetFragmentTolerance()
        {
            // The fragment tolerance is returned unconverted, whereas GetPrecursorSearchWindow
            // converts its value to a Tolerance.
            return FragmentTolerance.Value;
        }

        protected override Tolerance GetPrecursorSearchWindow()
        {
            return ProteomeDiscovererUtility.ConvertToTolerance(PrecursorSearchWindow.Value);
        }

        protected override libPUF.Search GetGRSearch()
        {
            return new GRAMSearch();
        }

        protected override bool GetOnlyBasic()
        {
            // Returns true exactly when annotated modifications are excluded.
            return !IncludeAllModifications.Value;
        }

        protected override ICandidateProteoformProvider GetSQLiteCandidateProteoformProvider(IProSightExtendedCoreInformationProvider psInfoProvider, Collection<int> geneIds, bool onlyBasic)
        {
            // This provider reads the SQLite database with monoisotopic masses and the node's
            // fixed modifications. It is restricted to geneIds and follows onlyBasic.
            return new SQLiteCandidateProteoformProvider(
                SQliteDatabase.Value, psInfoProvider, onlyBasic, true,
                MassType.Monoisotopic, _fixedModificationsCollection, geneIds);
        }

        protected override ICandidateProteoformProvider GetICandidateProteoformProvider(IProSightExtendedCoreInformationProvider psInfoProvider)
        {
            // This provider uses the same database, mass type and fixed modifications, but takes
            // no gene ids. It passes true where the gene restricted provider passes onlyBasic,
            // whatever IncludeAllModifications says.
            return new SQLiteCandidateProteoformProvider(
                SQliteDatabase.Value, psInfoProvider, true, true,
                MassType.Monoisotopic, _fixedModificationsCollection);
        }
    }
}
