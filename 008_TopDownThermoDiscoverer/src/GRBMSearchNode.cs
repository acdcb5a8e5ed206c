/*
 * Sets up a gene-restricted biomarker search as a workflow processing node by supplying the
 * settings that the sequence-tag search base reads while it runs. The base first compiles sequence
 * tags to find candidate genes. It then calls back into these overrides for the scoring
 * parameters, a candidate provider limited to those gene ids, and the search object and parameter
 * block used when it writes each spectrum's results to the output file. The tolerance, PTM switch
 * and hit-limit fields are read by the overrides each time they are called. The same values
 * therefore reach both the scoring search and the written file.
 */
using Thermo.Magellan.BL.Data.Constants;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing.Interfaces;
using TopDown.Search;
using Thermo.Magellan.MassSpec;
using TopDown.SequenceTag;
using Thermo.Magellan.BL.Processing;
using TopDown.Database;
using ProSightPC.Shared.Retriever;
using System.Collections.Concurrent;
using TopDown.Scoring.Lambda;
using ThermoFisher.CommonCore.Xtraction;
using TopDown.Interfaces;
using Thermo.Magellan.Proteomics;
using TopDown.InstrumentData;
using ProSightPC.Shared;
using System.IO;
using System.Collections.ObjectModel;
using IO = TopDown.IO;
using System.Collections.Generic;
using Thermo.Discoverer.EntityDataFramework.Controls;
using log4net;
using System;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Registers the node with its category and display name, declares MSn spectra as input and
    /// scored PSMs (with decoys) plus proteins as output, and ties it to a license feature.
    /// </summary>
    [LicenseFeature(
    Feature = "ProSightPDBase_1_1",
    Description = "ProSightPD Base license.",
    ShowIfNotAvailable = true)]
    [ProcessingNode("8e52d808-35df-43f5-adfb-4329ec250732",
    Category = "Sequence Database Search",
    DisplayName = "ProSightPD Gene Restricted BioMarker Search",
    MainVersion = 0, MinorVersion = 3,
    Description = "Performs an gene restricted biomarker search.",
    Visible = true)]

    [ConnectionPointDataContract(
    "IncomingSpectra",
    "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]

    [ConnectionPointDataContract(
    "OutgoingIdentifications",
    "http://thermo.magellan.com/owl/DataTypes/Psms",
    DataTypeAttributes = new[] { "http://thermo.magellan.com/owl/DataTypes/ScoredWithNativeScore", "http://thermo.magellan.com/owl/DataTypes/WithDecoys" })]

    [ConnectionPointDataContract(
    "OutgoingIdentifications",
    "http://thermo.magellan.com/owl/DataTypes/Proteins")]

    public class GRBMSearchNode : SequenceTagSearchNodeBase
    {
        // This flag feeds BiomarkerIncludePtms directly. Inverted, it also becomes the onlyBasic
        // flag, through GetOnlyBasic, for the gene-restricted candidate provider.
        [BooleanParameter(Category = "3. Biomarker Search",
        DisplayName = "Include UniProt Annotated Post Translational Modifications",
        Description = "Determines whether to include PTMs and polymorphisms when you perform a search." 
                    + "Please note that setting this to true will dramatically increase search time and that"
                    + " the database must have been created from a UniProt XML/Flatfile for PTMs/polymorphisms to be returned.",
        DefaultValue = "true",
        Position = 10)]
        public BooleanParameter LookForPartialSequenceMods;

        // This one tolerance is used four times: as BiomarkerTolerance, as the precursor search
        // window, as the intact tolerance in the written parameter block (ppm or Da kept), and as
        // intact_tolerance in the analysis record.
        [MassToleranceParameter(
        Category = "3. Biomarker Search",
        DisplayName = "No-enzyme Precursor Search Tolerance",
        Description = "Specifies the tolerance that should be used when comparing subsequence mass to observed precursors."
                      + " Please note that setting this to a large tolerance will potentially dramatically increase search time with large databases.",
        Subset = "Da|ppm",
        DefaultValue = "10 ppm",
        MinimumValue = "0.01 Da | 0.1 ppm",
        MaximumValue = "1000000 Da | 1000 ppm",
        Position = 11)]
        public MassToleranceParameter PartialSequenceTolerance;

        // The range is 1 to 50 ppm. The value goes to the scoring search, to the base for building
        // hit infos, and to the written parameters.
        [MassToleranceParameter(
        Category = "3. Biomarker Search",
        DisplayName = "Fragment Mass Tolerance",
        Description = "Specifies the tolerance that determines whether comparing an observed fragment ion mass to a theoretical fragment ion mass is considered a match.",
        IntendedPurpose = ParameterPurpose.BiomarkerFragmentTolerance,
        Subset = "Da|ppm",
        DefaultValue = "10 ppm",
        MinimumValue = "1 ppm",
        MaximumValue = "50 ppm",
        Position = 12)]
        public MassToleranceParameter FragmentTolerance;

        // Caps hits per target in the scoring search and sets the maximum hit count in both
        // written hit-criteria blocks, between 1 and 100.
        [IntegerParameter(
        Category = "1. Input Data",
        DisplayName = "Maximum Proteins To Return",
        Description = "Maximum proteins returned from search per experiment.",
        DefaultValue = "10",
        MinimumValue = "1",
        MaximumValue = "100",
        Position = 13,
        IsAdvanced = true,
        IsHidden = false)]
        public IntegerParameter MaximumProteinsToReturn;

        // Starts from the library defaults and switches to biomarker mode with relative mass.
        // Decoy search is off here because the base makes decoys itself by wrapping the candidate
        // provider in a shuffling provider when isDecoy is set. No PSI-MOD ids are given, at least
        // 4 fragments must match, and ranking does not use C-score.
        protected override SearchParameters CreateSearchParameters()
        {
            var searchParameters = SearchParameters.GetDefaultSearchParameters();
            searchParameters.RunDecoySearch = false;
            searchParameters.AbsoluteMass = false;
            searchParameters.Biomarker = true;
            searchParameters.BiomarkerIncludePtms = LookForPartialSequenceMods.Value;
            searchParameters.BiomarkerTolerance = this.PartialSequenceTolerance.Value.ConvertToTolerance();
            searchParameters.FragmentTolerance = this.FragmentTolerance.Value.ConvertToTolerance();
            searchParameters.PsiModListIds = new List<int>();
            searchParameters.MaxHitsPerTarget = MaximumProteinsToReturn.Value;
            searchParameters.MinimumMatchingFragments = 4;
            searchParameters.RankByCScore = false;
            return searchParameters;
        }

        // Builds the parameter block that is stored with every gene-restricted search in the
        // output file; the base calls this once per spectrum. The database name is the file name
        // without its extension, used as both names, so "proteome.sqlite" becomes "proteome".
        protected override libPUF.ISearchParameters CreatePufSearchParameters()
        {
            var pufParams = new libPUF.BiomarkerSearchParameters
            {
                IntactMassType = libPUF.MassType.monoisotopic,
                IntactTolerance = new libPUF.Tolerance(PartialSequenceTolerance.Value.Tolerance, PartialSequenceTolerance.Value.Unit == MassToleranceUnit.Ppm ? libPUF.MassUnit.ppm : libPUF.MassUnit.Da),
                FragmentTolerance = new libPUF.Tolerance((FragmentTolerance.Value.Tolerance), libPUF.MassUnit.ppm),
                FragmentMassType = libPUF.MassType.monoisotopic,
                Database = new libPUF.Warehouse(Path.GetFileNameWithoutExtension(SQliteDatabase.Value), Path.GetFileNameWithoutExtension(SQliteDatabase.Value))
            };
            // The hit limit comes from MaximumProteinsToReturn, and the minimum match share is set
            // to .1 as given.
            libPUF.HitCriteria hitCriteria = new libPUF.HitCriteria(1, MaximumProteinsToReturn.Value);
            hitCriteria.Score = new libPUF.HCScore();
            hitCriteria.MinMatchesPercent = .1;
            pufParams.HitCriteria = hitCriteria;
            pufParams.HitCriteria = hitCriteria;
            // The threshold is held as strings: an expected-value score where low is good, with a
            // cutoff of "1".
            pufParams.HitCriteria.Score.Score = "1";
            pufParams.HitCriteria.Score.Good = "low";
            pufParams.HitCriteria.Score.Type = "expected";
            pufParams.FixedModificationList = _fixedModificationList;
            // These 28 key and display-name pairs describe the PTM vocabulary in the written
            // parameters. The scoring search takes its proteoforms from the candidate provider
            // instead.
            pufParams.PTMList = new libPUF.PTMList();
            pufParams.PTMList.Add("phosphoadenosine", "Phosphoadenosine");
            pufParams.PTMList.Add("unassigned", "Unassigned");
            pufParams.PTMList.Add("aminoacid", "Amino acid");
            pufParams.PTMList.Add("dimethylation", "Dimethylation");
            pufParams.PTMList.Add("cysteine_glutathione_disulfide", "L-cysteine glutathione disulfide");
            pufParams.PTMList.Add("carboxylation", "Carboxylation");
            pufParams.PTMList.Add("pyruvic_acid", "Pyruvic acid");
            pufParams.PTMList.Add("fad", "FAD");
            pufParams.PTMList.Add("palmitate", "Palmitate");
            pufParams.PTMList.Add("double_oxidation", "Double oxidation");
            pufParams.PTMList.Add("diacylglycerol", "Diacylglycerol");
            pufParams.PTMList.Add("pyridoxal", "Pyridoxal phosphate");
            pufParams.PTMList.Add("phosphopantetheine_serine", "O3-phosphopantetheine-L-serine");
            pufParams.PTMList.Add("oxidation", "Oxidation");
            pufParams.PTMList.Add("lipoylation", "Lipoylation");
            pufParams.PTMList.Add("biotinylation", "Biotinylation");
            pufParams.PTMList.Add("trimethylation", "Trimethylation");
            pufParams.PTMList.Add("mureinyl_lysine", "N6-mureinyl-L-lysine");
            pufParams.PTMList.Add("phosphorylation", "Phosphorylation");
            pufParams.PTMList.Add("formylation", "Formylation");
            pufParams.PTMList.Add("acetylation", "Acetylation");
            pufParams.PTMList.Add("oxoalanine", "L-3-oxoalanine");
            pufParams.PTMList.Add("dipyrrolylmethanemethyl_cys", "dipyrrolylmethanemethyl-L-cysteine");
            pufParams.PTMList.Add("nitrosyl_cysteine", "S-nitrosyl-L-cysteine");
            pufParams.PTMList.Add("l_cystine", "L-cystine");
            pufParams.PTMList.Add("methyl_sulfide", "Methyl sulfide");
            pufParams.PTMList.Add("methylation", "Methylation (mono)");
            pufParams.PTMList.Add("phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine");
            return new libPUF.BiomarkerSearchParameters(pufParams);
        }
        // Step progress is current/total. For example, 50 of 200 gives 0.25, and total progress
        // becomes 0.58 because of the fixed .33 offset. The base calls this only inside loops over
        // a non-empty batch, so total is never zero.
        protected override void ShowProgressToUser(int current, int total)
        {
            double fractionComplete = (double)current / total;

            base.ReportSingleStepProgress(fractionComplete, "Progress");
            base.ReportTotalProgress((fractionComplete) + .33);
        }

        // Fills the analysis record as type "grbm" with id 1. The intact mass type is the
        // lower-case name of PrecursorMassType, which the base sets from the first spectrum of the
        // batch. Fragment mass type, multiplexing, iTraq and disulfide are fixed values.
        protected override void PopulateAnalysis(IO.PufAnalysis analysis, string databaseName)
        {
            analysis.Id = 1;
            analysis.Type = "grbm";
            analysis.SearchParameters.Add(CreateToleranceParameter("intact_tolerance", PartialSequenceTolerance.Value));
            analysis.SearchParameters.Add(new IO.PufSearchParameter("intact_mass_type", PrecursorMassType.ToString().ToLower()));
            analysis.SearchParameters.Add(new IO.PufSearchParameter("fragment_mass_type", "monoisotopic"));
            analysis.SearchParameters.Add(CreateToleranceParameter("fragment_tolerance", FragmentTolerance.Value));
            analysis.SearchParameters.Add(new IO.PufSearchParameter("multiplexing", "false"));
            analysis.SearchParameters.Add(new IO.PufSearchParameter("iTraq", "false"));
            analysis.SearchParameters.Add(new IO.PufSearchParameter("disulfide", "false"));
            analysis.Database = new IO.PufDatabase
            {
                DisplayName = databaseName,
                InternalName = databaseName
            };
            // Uses the same hit cap as the scoring search and requires at least one match.
            analysis.HitCriteria.Max = MaximumProteinsToReturn.Value;
            analysis.HitCriteria.Add(new IO.PufSearchParameter("minimum_matches_num", "1"));
        }

        // Returns the raw tolerance; the base converts it when it builds peptide hit infos.
        protected override MassTolerance GetFragmentTolerance()
        {
            return this.FragmentTolerance.Value;
        }

        // Uses the same window as BiomarkerTolerance, so both checks agree on precursor matches.
        protected override Tolerance GetPrecursorSearchWindow()
        {
            return this.PartialSequenceTolerance.Value.ConvertToTolerance();
        }

        // A new object is made for every spectrum. It holds the gene-restricted results next to
        // the sequence-tag search in that spectrum's experiment.
        protected override libPUF.Search GetGRSearch()
        {
            return new libPUF.GRBMSearch();
        }

        // Limits candidates to the gene ids collected from one spectrum's tag hits. onlyBasic
        // follows the PTM switch, unlike the tag stage, which always asks for basic forms.
        protected override ICandidateProteoformProvider GetSQLiteCandidateProteoformProvider(IProSightExtendedCoreInformationProvider psInfoProvider, Collection<int> geneIds, bool onlyBasic)
        {
            return new SQLiteCandidateProteoformProvider(SQliteDatabase.Value, psInfoProvider, onlyBasic, true, MassType.Monoisotopic, this._fixedModificationsCollection, geneIds);
        }

        // Basic forms are used whenever annotated PTMs are not wanted.
        protected override bool GetOnlyBasic()
        {
            return !LookForPartialSequenceMods.Value;
        }

        // Builds a provider with no gene restriction that always uses basic forms.
        protected override ICandidateProteoformProvider GetICandidateProteoformProvider(IProSightExtendedCoreInformationProvider psInfoProvider)
        {
            return new SQLiteCandidateProteoformProvider(SQliteDatabase.Value, psInfoProvider, true, true, MassType.Monoisotopic, this._fixedModificationsCollection);
        }
    }
}
