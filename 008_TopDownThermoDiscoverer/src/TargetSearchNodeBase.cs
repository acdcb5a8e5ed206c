/*
 * Defines an abstract search node whose public parameter fields carry attribute metadata such as
 * category, display name, defaults, bounds and position for the hosting framework to read.
 * GetFragmentTolerance and PopulateAnalysis read those values back. PopulateAnalysis fills a
 * PufAnalysis with tolerances, mass types, an optional fixed list of modification names, on/off
 * flags, the database name and hit limits. PrecursorMassType, CreateToleranceParameter and
 * CreatePtmListParameter are not declared here and are reached through the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.BasicSearch;
using TopDown.Interfaces;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.Proteomics;
using Thermo.Magellan.BL.Processing.Interfaces;
using Tuple = System.Tuple;
using TopDown.IO;
using System.Collections.Concurrent;
using System.Windows.Input;
using Thermo.Magellan.BL.Data.Constants;

namespace TopDown.Thermo.Discoverer
{
    // ReSharper disable once InconsistentNaming
    public abstract class TargetSearchNodeBase : SearchNodeBase
    {
        /// <summary>
        /// IsHidden keeps this parameter out of view, and neither method in this class reads its
        /// value.
        /// </summary>
        [EnzymeParameter(
            Category = "1. Input Data",
            DisplayName = "Enzyme Name",
            Description = "The reagent used for protein digestion.",
            IntendedPurpose = ParameterPurpose.AlgorithmSpecific,
            ValueRequired = true,
            IsHidden = true,
            DefaultValue ="Trypsin (Full)",
            Position = 2)]
        public EnzymeParameter Enzyme;

        /// <summary>
        /// The bounds give one value per unit, split by "|" in the same order as the Da|ppm subset;
        /// the value becomes the "intact_tolerance" search parameter.
        /// </summary>
        [MassToleranceParameter(
        Category = "2. Absolute Mass Search",
        DisplayName = "Precursor Mass Tolerance",
        Description = "Specifies the tolerance that determines whether comparing an observed precursor ion mass to a theoretical precursor ion mass is considered a match.",
        IntendedPurpose = ParameterPurpose.PrecursorTolerance,
        Subset = "Da|ppm",
        DefaultValue = "100 Da",
        MinimumValue = "0.01 Da | 0.1 ppm",
        MaximumValue = "1000000 Da | 1000 ppm",
        Position = 3)]
        public MassToleranceParameter PrecursorSearchWindow;

        /// <summary>
        /// Both bounds are given in ppm only, while the subset also allows Da; this value feeds
        /// both GetFragmentTolerance and the "fragment_tolerance" search parameter.
        /// </summary>
        [MassToleranceParameter(
        Category = "2. Absolute Mass Search",
        DisplayName = "Fragment Mass Tolerance",
        Description = "Specifies the tolerance that determines whether comparing an observed fragment ion mass to a theoretical fragment ion mass is considered a match.",
        IntendedPurpose = ParameterPurpose.FragmentTolerance,
        Subset = "Da|ppm",
        DefaultValue = "10 ppm",
        MinimumValue = "1 ppm",
        MaximumValue = "50 ppm",
        Position = 4)]
        public MassToleranceParameter FragmentTolerance;

        /// <summary>
        /// Written as "delta_m" with the text true or false.
        /// </summary>
        [BooleanParameter(
        Category = "2. Absolute Mass Search",
        DisplayName = "Delta M Mode",
        Description = "A technique for identifying protein forms containing unknown PTMs. The delta m is the difference between the observed precursor mass and the theoretical precursor mass.",
        DefaultValue = "false",
        Position = 5)]
        public BooleanParameter DeltaMMode;

        /// <summary>
        /// When true, PopulateAnalysis adds its fixed modification list to the analysis; when
        /// false, that list adds nothing.
        /// </summary>
        [BooleanParameter(
        Category = "2. Absolute Mass Search",
        DisplayName = "Include UniProt Annotated Post Translational Modifications",
        Description = "Determines whether to include PTMs and polymorphisms when you perform a database search. Note that the database must have been created from a UniProt XML/Flatfile for PTMs/polymorphisms to be returned.",
        DefaultValue = "true",
        Position = 6)]
        public BooleanParameter IncludeAllModifications;

        /// <summary>
        /// Limited to 1 through 100 with a default of 10; the value becomes HitCriteria.Max.
        /// </summary>
        [IntegerParameter(
        Category = "1. Input Data",
        DisplayName = "Maximum Proteins To Return",
        Description = "Maximum proteins returned from search per experiment.",
        DefaultValue = "10",
        MinimumValue = "1",
        MaximumValue = "100",
        Position = 10,
        IsAdvanced = true,
        IsHidden = false)]
        public IntegerParameter MaximumProteinsToReturn;

        protected override MassTolerance GetFragmentTolerance()
        {
            return FragmentTolerance.Value;
        }

        /// <summary>
        /// The analysis id is always 1 and the type always "absolute_mass", whatever the parameters
        /// are.
        /// </summary>
        protected override void PopulateAnalysis(PufAnalysis analysis, string databaseName)
        {
            analysis.Id = 1;
            analysis.Type = "absolute_mass";

            analysis.SearchParameters.Add(CreateToleranceParameter("intact_tolerance", PrecursorSearchWindow.Value));
            // Uses the enum member name in lower case.
            analysis.SearchParameters.Add(new PufSearchParameter("intact_mass_type", PrecursorMassType.ToString().ToLower()));

            analysis.SearchParameters.Add(CreateToleranceParameter("fragment_tolerance", FragmentTolerance.Value));
            // The fragment mass type is fixed to monoisotopic, whatever the precursor mass type
            // is.
            analysis.SearchParameters.Add(new PufSearchParameter("fragment_mass_type", "monoisotopic"));

            // Each pair maps a key to a display name, and each pair becomes one PtmList entry; the
            // dictionary is built anew on every call.
            if (IncludeAllModifications.Value)
                foreach (KeyValuePair<string, string> modificationPair in new Dictionary<string, string>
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
                    {"phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine"},
                })
                {
                    analysis.PtmList.Add(CreatePtmListParameter(modificationPair.Key, modificationPair.Value));
                }


            // bool.ToString gives True or False, so lowercasing yields the "true" or "false" the
            // other flags use.
            analysis.SearchParameters.Add(new PufSearchParameter("delta_m", DeltaMMode.Value.ToString().ToLower()));
            // Multiplexing, iTraq and disulfide are always sent as "false"; no parameter controls
            // them.
            analysis.SearchParameters.Add(new PufSearchParameter("multiplexing", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("iTraq", "false"));
            analysis.SearchParameters.Add(new PufSearchParameter("disulfide", "false"));

            // The same name is used as both the display name and the internal name.
            analysis.Database = new PufDatabase { DisplayName = databaseName, InternalName = databaseName };
            analysis.HitCriteria.Max = MaximumProteinsToReturn.Value;
            // A hit needs at least one match, a value that is fixed here rather than exposed as a
            // parameter.
            analysis.HitCriteria.Add(new PufSearchParameter("minimum_matches_num", "1"));
        }
    }
}
