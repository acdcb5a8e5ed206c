/*
 * Holds the editing state for one protein isoform in the annotator: its accession, description and
 * sequence, plus the modifications, substitutions, cleavages and disulfide bonds chosen per
 * residue. Create builds the model from a ProteinIsoform and seeds its proteoform count. The
 * selection setters keep each residue's standard and custom choices consistent and rewrite
 * CurrentProteinFeatures. The three Create*ProteinEntry methods then turn the current choices back
 * into a new ProteinEntry through the shared Set*Features helpers. Residue indexes on features are
 * 0-based, while cleavage and disulfide edits hold 1-based positions.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using TopDown.Biochemistry;
using TopDown.IO.UniProt;
using TopDown.Proteomics;
using TopDown.Tools;

namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// Members used here without a declaration, such as AminoAcidViewModels,
    /// CurrentProteinFeatures, EndogenousCleavages, DisulfideBonds, SelectedAminoAcid,
    /// SelectedAminoAcidViewModel and ProteoformCount, are inherited from
    /// BaseProteinAnnotatorViewModel. Most edit handlers below dereference
    /// SelectedAminoAcidViewModel without a null check, so a residue must be selected before they
    /// run.
    /// </summary>
    public class IsoformViewModel : BaseProteinAnnotatorViewModel
    {
        #region Other Public Properties

        public Dictionary<string, IndexModifications> SelectedTerminusModsPerIndex { get; set; }
        public AminoAcidViewModel NTermAminoAcidViewModel { get; set; }
        public AminoAcidViewModel CTermAminoAcidViewModel { get; set; }

        #endregion Other Public Properties

        #region Public Methods

        /// <summary>
        /// Builds a view model from an isoform and its monoisotopic mass. Features are copied only
        /// when the mass does not exceed maxExpansionMass. With the default of 100000, a 120000 Da
        /// isoform starts with an empty feature list, while a 50000 Da one keeps all its features.
        /// ProteoformCount is seeded from every isoform feature either way. isoform.ProteinEntry
        /// must be non-null, because each branch of the description logic below reads its
        /// Description.
        /// </summary>
        public static IsoformViewModel Create(ProteinIsoform isoform, double monoisotopicMass, double maxExpansionMass = 100000)
        {
            // Custom mass additions start enabled. In this class they are switched off only when
            // an always-present modification is chosen on the selected residue.
            var isoModel = new IsoformViewModel { Accession = isoform.AccessionNumber, Sequence = isoform.Sequence, Description = isoform.Description, ProteinAnnotatorProteinIsoform = isoform, CurrentProteinFeatures = maxExpansionMass >= monoisotopicMass && isoform.Features != null ? isoform.Features.ToList() : new List<IProteinFeature>(), ProteoformCount = SetInitialProteoformCount(isoform), Mass = monoisotopicMass, CanAddCustomMassModification = true };

            // TryParse leaves isInt at 0 both when the description is not a number and when it is
            // the number 0. Only a nonzero integer description, such as "2", is therefore treated
            // as numeric.
            int isInt = 0;
            int.TryParse(isoform.Description, out isInt);

            // A non-numeric description is joined to the entry description when the two differ:
            // entry "Hemoglobin" with isoform "Isoform Beta" gives "Hemoglobin : Isoform Beta",
            // and identical text is kept once. A numeric or empty isoform description is replaced
            // by the entry description. The accession is used only when both descriptions are
            // empty.
            if (isInt == 0 && !string.IsNullOrEmpty(isoform.Description) && !string.IsNullOrEmpty(isoform.ProteinEntry.Description))
            {
                if (isoform.ProteinEntry.Description != isoform.Description)
                {
                    isoModel.Description = isoform.ProteinEntry.Description + " : " + isoform.Description;
                }
                else
                {
                    isoModel.Description = isoform.Description;
                }
            }
            else if (!string.IsNullOrEmpty(isoform.ProteinEntry.Description))
            {
                isoModel.Description = isoform.ProteinEntry.Description;
            }
            else if (string.IsNullOrEmpty(isoModel.Description) && !string.IsNullOrEmpty(isoModel.Accession))
            {
                isoModel.Description = isoModel.Accession;
            }

            // A freshly created model is its own original, so OriginalIsoformViewModel is set for
            // every model that comes from Create.
            isoModel.OriginalIsoformViewModel = isoModel;
            return isoModel;
        }

        /// <summary>
        /// Converts the current edits into a new ProteinEntry holding a single isoform. Features
        /// are gathered into one list in a fixed order: PTMs, SNPs, custom masses, then cleavages
        /// and, when includeDisulfides is true, disulfide bonds. That list becomes the isoform's
        /// Features. Each helper catches its own exceptions, so the entry is still built from
        /// whatever features were gathered before a failure.
        /// </summary>
        public IProteinEntry CreateProteinEntry(bool includeDisulfides)
        {
            var proteinFeatures = new List<IProteinFeature>();

            // Runs first. When AminoAcidViewModels exists, it also replaces CurrentProteinFeatures
            // with a list rebuilt from the residue selections, so later readers of
            // CurrentProteinFeatures see the state this call produced.
            SetPtmFeatures(proteinFeatures);
            SetSnpFeatures(proteinFeatures);
            SetCustomFeatures(proteinFeatures);
            SetRangeFeatures(proteinFeatures, includeDisulfides);

            ProteinEntry proteinEntry;
            ProteinIsoform proteinIsoform;
            // With no source entry the fallback below has no gene name, and the -9999 taxon marks
            // an entry with no taxon.
            if (ProteinAnnotatorProteinIsoform.ProteinEntry != null)
            {
                // Gene name and taxon are carried over from the source entry. Accession and
                // description come from this view model, so edits to either show up in the new
                // entry.
                proteinEntry = new ProteinEntry(this.Accession, ProteinAnnotatorProteinIsoform.ProteinEntry.GeneName, this.Description, ProteinAnnotatorProteinIsoform.ProteinEntry.TaxonId);
                proteinIsoform = new ProteinIsoform(this.Accession, proteinEntry, this.Description, this.Sequence);
                // An accession containing a hyphen anywhere, such as "P12345-2", marks a
                // non-canonical isoform; "P12345" is canonical.
                if (this.Accession.Contains("-"))
                {
                    proteinIsoform.IsCanonical = false;
                }
                else
                {
                    proteinIsoform.IsCanonical = true;
                }
                proteinIsoform.Features = proteinFeatures;
                // The new entry lists exactly this one isoform, and that isoform was constructed
                // pointing back at the entry.
                proteinEntry.Isoforms = new List<IProteinIsoform> { proteinIsoform };

                return proteinEntry;
            }

            // The fallback entry has the same single-isoform structure, canonical rule and feature
            // list as the branch above.
            var pe = new ProteinEntry(this.Accession, null, this.Description, -9999);
            var pi = new ProteinIsoform(this.Accession, pe, this.Description, this.Sequence);
            if (this.Accession.Contains("-"))
            {
                pi.IsCanonical = false;
            }
            else
            {
                pi.IsCanonical = true;
            }
            pi.Features = proteinFeatures;
            pe.Isoforms = new List<IProteinIsoform> { pi };

            return pe;
        }

        /// <summary>
        /// Works like CreateProteinEntry except for the range step. Each cleavage edit keeps the
        /// feature type named by its ProteinFeatureTypeDescription instead of being forced to
        /// EndogenousCleavage, so signal, chain or propeptide ranges keep their kind.
        /// </summary>
        public IProteinEntry CreateXmlProteinEntry(bool includeDisulfides)
        {
            var proteinFeatures = new List<IProteinFeature>();

            SetPtmFeatures(proteinFeatures);
            SetSnpFeatures(proteinFeatures);
            SetCustomFeatures(proteinFeatures);
            // Each range's description string is mapped through GetProteinFeatureType, and an
            // unrecognised string becomes ModifiedResidue.
            SetXmlRangeFeatures(proteinFeatures, includeDisulfides);

            ProteinEntry proteinEntry;
            ProteinIsoform proteinIsoform;
            if (ProteinAnnotatorProteinIsoform.ProteinEntry != null)
            {
                proteinEntry = new ProteinEntry(this.Accession, ProteinAnnotatorProteinIsoform.ProteinEntry.GeneName, this.Description, ProteinAnnotatorProteinIsoform.ProteinEntry.TaxonId);
                proteinIsoform = new ProteinIsoform(this.Accession, proteinEntry, this.Description, this.Sequence);
                if (this.Accession.Contains("-"))
                {
                    proteinIsoform.IsCanonical = false;
                }
                else
                {
                    proteinIsoform.IsCanonical = true;
                }
                proteinIsoform.Features = proteinFeatures;
                proteinEntry.Isoforms = new List<IProteinIsoform> { proteinIsoform };

                return proteinEntry;
            }

            // Without a source entry, the entry is built with no gene name and the -9999 taxon, as
            // in CreateProteinEntry.
            var pe = new ProteinEntry(this.Accession, null, this.Description, -9999);
            var pi = new ProteinIsoform(this.Accession, pe, this.Description, this.Sequence);
            if (this.Accession.Contains("-"))
            {
                pi.IsCanonical = false;
            }
            else
            {
                pi.IsCanonical = true;
            }
            pi.Features = proteinFeatures;
            pe.Isoforms = new List<IProteinIsoform> { pi };

            return pe;
        }

        /// <summary>
        /// Builds the entry used for expansion. It has the same PTM, SNP and custom features plus
        /// endogenous cleavages, but never disulfide bonds, whatever DisulfideBonds holds.
        /// </summary>
        public IProteinEntry CreateExpansionProteinEntry()
        {
            var proteinFeatures = new List<IProteinFeature>();

            SetPtmFeatures(proteinFeatures);
            SetSnpFeatures(proteinFeatures);
            SetCustomFeatures(proteinFeatures);
            SetRangeFeaturesWithoutDisulfideBonds(proteinFeatures);

            ProteinEntry proteinEntry;
            ProteinIsoform proteinIsoform;
            if (ProteinAnnotatorProteinIsoform.ProteinEntry != null)
            {
                proteinEntry = new ProteinEntry(this.Accession, ProteinAnnotatorProteinIsoform.ProteinEntry.GeneName, this.Description, ProteinAnnotatorProteinIsoform.ProteinEntry.TaxonId);
                proteinIsoform = new ProteinIsoform(this.Accession, proteinEntry, this.Description, this.Sequence);
                if (this.Accession.Contains("-"))
                {
                    proteinIsoform.IsCanonical = false;
                }
                else
                {
                    proteinIsoform.IsCanonical = true;
                }
                proteinIsoform.Features = proteinFeatures;
                proteinEntry.Isoforms = new List<IProteinIsoform> { proteinIsoform };

                return proteinEntry;
            }

            var pe = new ProteinEntry(this.Accession, null, this.Description, -9999);
            var pi = new ProteinIsoform(this.Accession, pe, this.Description, this.Sequence);

            // Same canonical rule as the other builders: a hyphen in the accession means
            // non-canonical.
            if (this.Accession.Contains("-"))
            {
                pi.IsCanonical = false;
            }
            else
            {
                pi.IsCanonical = true;
            }
            pi.Features = proteinFeatures;
            pe.Isoforms = new List<IProteinIsoform> { pi };

            return pe;
        }

        /// <summary>
        /// Rebuilds CurrentProteinFeatures from the residue view models, then copies only its
        /// single-residue ModifiedResidue features into proteinFeatures. When AminoAcidViewModels
        /// is null, CurrentProteinFeatures is left as it was and filtered the same way, so features
        /// loaded by Create are exported without change.
        /// </summary>
        private void SetPtmFeatures(List<IProteinFeature> proteinFeatures)
        {
            try
            {
                //Standard mods
                if (this.AminoAcidViewModels != null)
                {
                    // Collects one PTM feature for each selected standard modification and one SNP
                    // feature for each substitution on every residue. This list replaces
                    // CurrentProteinFeatures wholesale, dropping anything that was there before.
                    var modFeatures = new List<IProteinFeature>();

                    foreach (var v in AminoAcidViewModels)
                    {
                        // Only items that are AminoAcidViewModel instances and have modification
                        // lists contribute; other items in the collection are passed over.
                        if (v.ModificationLists != null && v is AminoAcidViewModel)
                        {
                            if (v.ModificationLists.PointModificationRoleViewModels != null)
                            {
                                foreach (var x in v.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                                {
                                    // The PTM is placed at the residue's 0-based Index and carries
                                    // the selection's modification set id, modification id and
                                    // always-present flag.
                                    modFeatures.Add(ProteinFeature.CreatePtm(v.Index, x.Modification.ModificationSetId, x.Modification.ModificationId, 1, null, x.IsAlwaysPresent));
                                }
                            }

                            //SNP
                            if (v.ModificationLists.SingleNucleotidePolymorphisms != null)
                            {
                                foreach (var x in v.ModificationLists.SingleNucleotidePolymorphisms)
                                {
                                    modFeatures.Add(ProteinFeature.CreateSnp(v.Index, x.NewAminoAcid));
                                }
                            }
                        }
                    }
                    CurrentProteinFeatures = modFeatures;
                }

                if (CurrentProteinFeatures != null)
                {
                    foreach (var f in CurrentProteinFeatures)
                    {
                        // Only features that start and end on one residue and have type
                        // ModifiedResidue are exported here. Range features come from the range
                        // helpers, and SNPs are added separately by SetSnpFeatures.
                        var singleResidue = f.StartIndex == f.EndIndex;
                        var modifiedResidue = f.Type == ProteinFeatureType.ModifiedResidue;

                        if (singleResidue && modifiedResidue)
                        {
                            // A valid index lies in 0..Sequence.Length-1. For a 150-residue
                            // sequence, an index of 150 is reported in a message and the feature
                            // is left out rather than failing the export.
                            if (f.StartIndex < 0 || f.StartIndex >= this.Sequence.Length)
                            {
                                MessageBox.Show($"PTM for {Accession}: {((IModificationIdentifier)f).ModificationSetId} {((IModificationIdentifier)f).ModificationId} skipped because of problem with index.");
                            }
                            else
                            {
                                proteinFeatures.Add(f);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception shows two message boxes, a general one and then the exception
                // text, and the method returns. Features already added stay in the caller's list.
                MessageBox.Show("Error setting ProSight Annotator PTMs.");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds one SNP feature for each substitution on each residue, at the residue's 0-based
        /// Index, carrying the new amino acid. Unlike SetPtmFeatures, it leaves
        /// CurrentProteinFeatures untouched and does not require the item to be an
        /// AminoAcidViewModel.
        /// </summary>
        private void SetSnpFeatures(List<IProteinFeature> proteinFeatures)
        {
            try
            {
                if (this.AminoAcidViewModels != null)
                {
                    foreach (var v in AminoAcidViewModels)
                    {
                        //SNP
                        if (v.ModificationLists != null && v.ModificationLists.SingleNucleotidePolymorphisms != null)
                        {
                            foreach (var x in v.ModificationLists.SingleNucleotidePolymorphisms)
                            {
                                // The range check runs once per substitution, so a residue with an
                                // out-of-range index and two substitutions shows two messages.
                                if (v.Index < 0 || v.Index >= this.Sequence.Length)
                                {
                                    MessageBox.Show($"SNP for {Accession} : {x.OriginalAminoAcid}->{x.NewAminoAcid} skipped because of problem with index.");
                                }
                                else
                                {
                                    proteinFeatures.Add(ProteinFeature.CreateSnp(v.Index, x.NewAminoAcid));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting ProSight Annotator SNPs.");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds a one-residue custom feature for each selected custom modification on each residue.
        /// Each feature carries the modification's always-present flag and name. Out-of-range
        /// residues are reported and passed over.
        /// </summary>
        private void SetCustomFeatures(List<IProteinFeature> proteinFeatures)
        {
            try
            {
                //Custom Mods
                if (this.AminoAcidViewModels != null)
                {
                    foreach (var v in AminoAcidViewModels)
                    {
                        //Custom Mods
                        if (v.ModificationLists != null && v.ModificationLists.CustomModifications != null)
                        {
                            foreach (var x in v.CustomModificationCollection.Where(x => x.IsSelected))
                            {
                                if (v.Index < 0 || v.Index >= this.Sequence.Length)
                                {
                                    MessageBox.Show($"Custom Mass Modification for {Accession} : {x.MonoMass} skipped because of problem with index.");
                                }
                                else
                                {
                                    // A formula takes precedence over a mass. An entry with both
                                    // becomes a formula feature, and an entry with neither adds
                                    // nothing.
                                    if (!string.IsNullOrEmpty(x.Formula))
                                    {
                                        proteinFeatures.Add(AnnotatorProteinFeature.CreateCustomModificationChemicalFormula(v.Index, v.Index, x.Formula, null, x.IsAlwaysPresent, x.ModName));
                                    }
                                    else if (x.MonoMass != null)
                                    {
                                        // The mass is written with the invariant culture, so
                                        // 15.9949 always becomes "15.9949", never "15,9949" under
                                        // a locale that uses decimal commas.
                                        proteinFeatures.Add(AnnotatorProteinFeature.CreateCustomModificationMass(v.Index, v.Index, x.MonoMass.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), null, x.IsAlwaysPresent, x.ModName));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting ProSight Annotator SNPs.");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Converts cleavage and disulfide edits, which hold 1-based inclusive positions, into
        /// 0-based features. On a 10-residue sequence, a range from 3 to 10 becomes a feature from
        /// 2 to 9. A start of 0, a start after the end, or an end of 11 is reported and skipped.
        /// </summary>
        private void SetRangeFeatures(List<IProteinFeature> proteinFeatures, bool includeDisulfides)
        {
            try
            {
                //Range Cleavage
                if (this.EndogenousCleavages != null)
                {
                    foreach (var v in EndogenousCleavages)
                    {
                        if (v.StartIndex < 1 || v.StartIndex > v.EndIndex || v.EndIndex > this.Sequence.Length)
                        {
                            MessageBox.Show("Range Feature for " + Accession + " skipped because of problem with indexes");
                            continue;
                        }

                        // Every cleavage edit is exported as EndogenousCleavage, whatever kind its
                        // description names. CreateXmlProteinEntry is the path that keeps the
                        // kind.
                        proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(v.StartIndex - 1, v.EndIndex - 1, ProteinFeatureType.EndogenousCleavage, null, null, null));
                    }
                }

                //Disulfide
                if (this.DisulfideBonds != null & includeDisulfides)
                {
                    // Reached only when DisulfideBonds exists and includeDisulfides is true. Both
                    // ends get the same check and shift, so a bond between positions 5 and 40 is
                    // stored as 4 and 39.
                    foreach (var v in DisulfideBonds)
                    {
                        if (v.StartIndex < 1 || v.StartIndex > v.EndIndex || v.EndIndex > this.Sequence.Length)
                        {
                            MessageBox.Show("Range Feature for " + Accession + " skipped because of problem with indexes");
                            continue;
                        }

                        proteinFeatures.Add(ProteinFeature.CreateDisulfideBond(v.StartIndex - 1, v.EndIndex - 1, null, null));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting ProSight Annotator range features.");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses the same validation and 1-to-0-based shift as SetRangeFeatures. The only difference
        /// is the cleavage feature type, which comes from each edit's
        /// ProteinFeatureTypeDescription.
        /// </summary>
        private void SetXmlRangeFeatures(List<IProteinFeature> proteinFeatures, bool includeDisulfides)
        {
            try
            {
                //Range Cleavage
                if (this.EndogenousCleavages != null)
                {
                    foreach (var v in EndogenousCleavages)
                    {
                        if (v.StartIndex < 1 || v.StartIndex > v.EndIndex || v.EndIndex > this.Sequence.Length)
                        {
                            MessageBox.Show("Range Feature for " + Accession + " skipped because of problem with indexes");
                            continue;
                        }

                        proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(v.StartIndex - 1, v.EndIndex - 1, GetProteinFeatureType(v.ProteinFeatureTypeDescription), null, null, null));
                    }
                }

                //Disulfide
                if (this.DisulfideBonds != null & includeDisulfides)
                {
                    foreach (var v in DisulfideBonds)
                    {
                        if (v.StartIndex < 1 || v.StartIndex > v.EndIndex || v.EndIndex > this.Sequence.Length)
                        {
                            MessageBox.Show("Range Feature for " + Accession + " skipped because of problem with indexes");
                            continue;
                        }

                        proteinFeatures.Add(ProteinFeature.CreateDisulfideBond(v.StartIndex - 1, v.EndIndex - 1, null, null));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting ProSight Annotator range features.");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Maps a type name to the enum by exact, case-sensitive match. The disulfide name is
        /// "Disulfide Bond" with a space, while the others are single words. Any other text,
        /// including null or "Disulfide bond" in lower case, falls to ModifiedResidue.
        /// </summary>
        private ProteinFeatureType GetProteinFeatureType(string type)
        {
            switch (type)
            {
                case "Disulfide Bond":
                    return ProteinFeatureType.DisulfideBond;

                case "EndogenousCleavage":
                    return ProteinFeatureType.EndogenousCleavage;

                case "Signal":
                    return ProteinFeatureType.Signal;

                case "Propep":
                    return ProteinFeatureType.Propep;

                case "Transit":
                    return ProteinFeatureType.Transit;

                case "Chain":
                    return ProteinFeatureType.Chain;

                case "Peptide":
                    return ProteinFeatureType.Peptide;

                case "InsertionOrDeletion":
                    return ProteinFeatureType.InsertionOrDeletion;

                case "ModifiedResidue":
                    return ProteinFeatureType.ModifiedResidue;

                case "MonomerSubstitution":
                    return ProteinFeatureType.MonomerSubstitution;

                case "SequenceVariation":
                    return ProteinFeatureType.SequenceVariation;

                default:
                    return ProteinFeatureType.ModifiedResidue;
            }
        }

        /// <summary>
        /// Exports only the cleavage edits, with the same checks and index shift as
        /// SetRangeFeatures called with includeDisulfides false.
        /// </summary>
        private void SetRangeFeaturesWithoutDisulfideBonds(List<IProteinFeature> proteinFeatures)
        {
            try
            {
                //Range Cleavage
                if (this.EndogenousCleavages != null)
                {
                    foreach (var v in EndogenousCleavages)
                    {
                        if (v.StartIndex < 1 || v.StartIndex > v.EndIndex || v.EndIndex > this.Sequence.Length)
                        {
                            MessageBox.Show("Range Feature for " + Accession + " skipped because of problem with indexes");
                            continue;
                        }

                        proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(v.StartIndex - 1, v.EndIndex - 1, ProteinFeatureType.EndogenousCleavage, null, null, null));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting ProSight Annotator range features.");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Estimates how many proteoforms an isoform allows, from its features. Each residue
        /// contributes a factor of optional mods + 1, all substitutions together contribute one
        /// factor of substitutions + 1, and a leading M doubles the total. For "MKC" with two
        /// optional mods on index 1, one on index 2 and one substitution, the residue factors give
        /// 1·3·2·1 = 6. The substitution makes that 12, and the M makes it 24.
        /// </summary>
        public static BigInteger SetInitialProteoformCount(IProteinIsoform isoform)
        {
            BigInteger proteoformCount = 1;
            BigInteger swapCount = 0;
            // Has one slot per residue plus one, so a feature at index Sequence.Length is still
            // counted. A start index below 0 or above the length throws IndexOutOfRangeException,
            // and Sequence must be non-null.
            var modsPerIndex = new int[isoform.Sequence.Length + 1];

            if (isoform.Features != null)
            {
                foreach (var f in isoform.Features)
                {
                    var singleResidue = f.StartIndex == f.EndIndex;
                    var modifiedResidue = f.Type == ProteinFeatureType.ModifiedResidue;
                    var featuredProtein = f.Type == ProteinFeatureType.FeaturedProtein;
                    var hasReplacement = f.Type == ProteinFeatureType.MonomerSubstitution && !string.IsNullOrEmpty(f.ReplacementSequence);
                    var alwaysPresent = f.IsAlwaysPresent;

                    // Only single-residue ModifiedResidue or FeaturedProtein features that are not
                    // always present add a choice. Always-present mods are fixed and do not
                    // multiply the count.
                    if (((singleResidue && modifiedResidue) || (singleResidue && featuredProtein)) && !alwaysPresent)
                    {
                        modsPerIndex[f.StartIndex]++;
                    }
                    // Substitutions are pooled rather than multiplied per site: three
                    // substitutions give a factor of 4, not 8.
                    if (singleResidue && hasReplacement)
                    {
                        swapCount++;
                    }
                }
            }

            // Residues with no optional mods contribute a factor of 1, so the product grows only
            // at modified sites. BigInteger keeps the product exact; 64 sites with two choices
            // each would already exceed the range of ulong.
            for (int i = 0; i < modsPerIndex.Length; i++)
            {
                proteoformCount *= (modsPerIndex[i] + 1);
            }
            if (swapCount > 0)
            {
                proteoformCount *= swapCount + 1;
            }
            // A sequence starting with 'M' doubles the count. In the example above, "KMC" would
            // stay at 12 while "MKC" gives 24.
            if (!string.IsNullOrWhiteSpace(isoform.Sequence) && isoform.Sequence.Length > 0)
            {
                proteoformCount = isoform.Sequence[0] != 'M' ? proteoformCount : proteoformCount * 2;
            }

            return proteoformCount;
        }

        //Requires CurrentProteinFeatures
        public void SetProteoformCountAfterFeatureEditorCurrentProteinFeatures()
        {
            BigInteger proteoformCount = 1;
            BigInteger swapCount = 0;
            var modsPerIndex = new int[this.Sequence.Length + 1];

            foreach (var f in CurrentProteinFeatures)
            {
                var singleResidue = f.StartIndex == f.EndIndex;
                var modifiedResidue = f.Type == ProteinFeatureType.ModifiedResidue;
                var featuredProtein = f.Type == ProteinFeatureType.FeaturedProtein;
                var hasReplacement = f.Type == ProteinFeatureType.MonomerSubstitution && !string.IsNullOrEmpty(f.ReplacementSequence);
                var alwaysPresent = f.IsAlwaysPresent;

                if (((singleResidue && modifiedResidue) || (singleResidue && featuredProtein)) && !alwaysPresent)
                {
                    modsPerIndex[f.StartIndex]++;
                }
                if (singleResidue && hasReplacement)
                {
                    swapCount++;
                }
            }

            for (int i = 0; i < modsPerIndex.Length; i++)
            {
                proteoformCount *= (modsPerIndex[i] + 1);
            }
            if (swapCount > 0)
            {
                proteoformCount *= swapCount + 1;
            }
            // A blank or whitespace-only sequence takes the plain product; otherwise a leading 'M'
            // doubles it.
            if (!string.IsNullOrWhiteSpace(this.Sequence))
            {
                if (this.Sequence.Length > 0)
                {
                    ProteoformCount = this.Sequence[0] != 'M' ? proteoformCount : proteoformCount * 2;
                }
            }
            else
            {
                ProteoformCount = proteoformCount;
            }
        }

        //Requires AminoAcidViewModels
        public void SetProteoformCountAfterFeatureEditorAminoAcidViewModels()
        {
            BigInteger proteoformCount = 1;
            BigInteger swapCount = 0;

            if (AminoAcidViewModels != null)
            {
                foreach (var v in AminoAcidViewModels)
                {
                    if (v.ModificationLists != null && v is AminoAcidViewModel)
                    {
                        // The factor starts at the number of selected standard mods and gains 1
                        // for the unmodified residue, so a residue with nothing selected
                        // contributes 1.
                        BigInteger numberOfModificationsPerResidue = 0;
                        numberOfModificationsPerResidue += v.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected).Count();
                        numberOfModificationsPerResidue++;

                        if (v.CustomModificationCollection != null)
                        {
                            numberOfModificationsPerResidue += v.CustomModificationCollection.Where(x => x.IsSelected).Count();
                        }

                        proteoformCount *= numberOfModificationsPerResidue;

                        // For any residue that has modification lists, both
                        // PointModificationRoleViewModels and SingleNucleotidePolymorphisms must
                        // be non-null, since both are read without a check.
                        swapCount += v.ModificationLists.SingleNucleotidePolymorphisms.Count;
                    }
                }
            }

            if (swapCount > 0)
            {
                proteoformCount *= swapCount + 1;
            }

            // AminoAcidViewModels[0] is read, so a non-null collection is expected to contain at
            // least one item. The Sequence fallback applies only when the collection itself is
            // null.
            if (AminoAcidViewModels != null)
            {
                if (AminoAcidViewModels[0] != null)
                {
                    ProteoformCount = AminoAcidViewModels[0].Symbol != "M" ? proteoformCount : proteoformCount * 2;
                }
                else
                {
                    ProteoformCount = proteoformCount;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(this.Sequence))
                {
                    if (this.Sequence.Length > 0)
                    {
                        ProteoformCount = this.Sequence[0] != 'M' ? proteoformCount : proteoformCount * 2;
                    }
                }
                else
                {
                    ProteoformCount = proteoformCount;
                }
            }
        }

        //Requires AminoAcidViewModels
        public void UpdateProteoformCountOnChange()
        {
            BigInteger proteoformCount = 1;
            BigInteger swapCount = 0;

            foreach (var v in AminoAcidViewModels)
            {
                if (v.ModificationLists != null && v is AminoAcidViewModel)
                {
                    BigInteger numberOfModificationsPerResidue = 0;
                    numberOfModificationsPerResidue += v.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected && !x.IsAlwaysPresent).Count();
                    numberOfModificationsPerResidue++;

                    if (v.CustomModificationCollection != null)
                    {
                        numberOfModificationsPerResidue += v.CustomModificationCollection.Where(x => x.IsSelected && !x.IsAlwaysPresent).Count();

                    }

                    proteoformCount *= numberOfModificationsPerResidue;


                    // Only residues with substitutions add to the pool. Three residues with one
                    // substitution each give a shared factor of 4.
                    if (v.ModificationLists.SingleNucleotidePolymorphisms.Count > 0)
                    {
                        swapCount += v.ModificationLists.SingleNucleotidePolymorphisms.Count;
                    }
                }
            }

            if (swapCount > 0)
            {
                proteoformCount *= swapCount + 1;
            }

            if (AminoAcidViewModels != null)
            {
                if (AminoAcidViewModels[0] != null)
                {
                    ProteoformCount = AminoAcidViewModels[0].Symbol != "M" ? proteoformCount : proteoformCount * 2;
                }
                else
                {
                    ProteoformCount = proteoformCount;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(this.Sequence))
                {
                    if (this.Sequence.Length > 0)
                    {
                        ProteoformCount = this.Sequence[0] != 'M' ? proteoformCount : proteoformCount * 2;
                    }
                }
                else
                {
                    ProteoformCount = proteoformCount;
                }
            }
        }

        /// <summary>
        /// Turns on the Include flag for one amino-acid letter. Flags are only ever set here, never
        /// cleared. Letters with no case, such as B, J, X or Z, as well as multi-letter or null
        /// input, reach the default branch and only write to the console.
        /// </summary>
        public void CheckSNP(string symbol)
        {
            switch (symbol)
            {
                case "A":
                    IncludeASNP = true;
                    break;

                case "C":
                    IncludeCSNP = true;
                    break;

                case "D":
                    IncludeDSNP = true;
                    break;

                case "E":
                    IncludeESNP = true;
                    break;

                case "F":
                    IncludeFSNP = true;
                    break;

                case "G":
                    IncludeGSNP = true;
                    break;

                case "H":
                    IncludeHSNP = true;
                    break;

                case "I":
                    IncludeISNP = true;
                    break;

                case "K":
                    IncludeKSNP = true;
                    break;

                case "L":
                    IncludeLSNP = true;
                    break;

                case "M":
                    IncludeMSNP = true;
                    break;

                case "N":
                    IncludeNSNP = true;
                    break;

                case "O":
                    IncludeOSNP = true;
                    break;

                case "P":
                    IncludePSNP = true;
                    break;

                case "Q":
                    IncludeQSNP = true;
                    break;

                case "R":
                    IncludeRSNP = true;
                    break;

                case "S":
                    IncludeSSNP = true;
                    break;

                case "T":
                    IncludeTSNP = true;
                    break;

                case "U":
                    IncludeUSNP = true;
                    break;

                case "V":
                    IncludeVSNP = true;
                    break;

                case "W":
                    IncludeWSNP = true;
                    break;

                case "Y":
                    IncludeYSNP = true;
                    break;

                default:
                    Console.WriteLine("Default case");
                    break;
            }
        }

        /// <summary>
        /// Translates a protein feature type into its UniProt counterpart. EndogenousCleavage,
        /// InsertionOrDeletion and MonomerSubstitution map to Unknown. ModifiedResidue and every
        /// unlisted type, FeaturedProtein included, map to MinimumAndMaximum.
        /// </summary>
        private UniprotFeatureType GetUniProtFeatureType(ProteinFeatureType type)
        {
            switch (type)
            {
                case ProteinFeatureType.DisulfideBond:
                    {
                        return UniprotFeatureType.DisulfideBond;
                    }
                case ProteinFeatureType.Chain:
                    {
                        return UniprotFeatureType.Chain;
                    }
                case ProteinFeatureType.Peptide:
                    {
                        return UniprotFeatureType.Peptide;
                    }
                case ProteinFeatureType.Propep:
                    {
                        return UniprotFeatureType.Propep;
                    }
                case ProteinFeatureType.Signal:
                    {
                        return UniprotFeatureType.Signal;
                    }
                case ProteinFeatureType.Transit:
                    {
                        return UniprotFeatureType.Transit;
                    }
                case ProteinFeatureType.EndogenousCleavage:
                    {
                        return UniprotFeatureType.Unknown;
                    }
                case ProteinFeatureType.InsertionOrDeletion:
                    {
                        return UniprotFeatureType.Unknown;
                    }
                case ProteinFeatureType.ModifiedResidue:
                    {
                        return UniprotFeatureType.MinimumAndMaximum;
                    }
                case ProteinFeatureType.MonomerSubstitution:
                    {
                        return UniprotFeatureType.Unknown;
                    }
                case ProteinFeatureType.SequenceVariation:
                    {
                        return UniprotFeatureType.SequenceVariation;
                    }

                default:
                    {
                        return UniprotFeatureType.MinimumAndMaximum;
                    }
            }
        }

        /// <summary>
        /// Counts the given isoform's features with the SetInitialProteoformCount rules. The
        /// leading-M doubling, however, is decided from this model's own residues or Sequence, not
        /// from the isoform. The value set on the first line is replaced on every path before the
        /// method returns.
        /// </summary>
        public void GetProteoformCount(IProteinIsoform isoform)
        {
            ProteoformCount = 1;

            BigInteger proteoformCount = 1;
            BigInteger swapCount = 0;
            var modsPerIndex = new int[isoform.Sequence.Length + 1];

            if (isoform.Features != null)
            {
                foreach (var f in isoform.Features)
                {
                    var singleResidue = f.StartIndex == f.EndIndex;
                    var modifiedResidue = f.Type == ProteinFeatureType.ModifiedResidue;
                    var featuredProtein = f.Type == ProteinFeatureType.FeaturedProtein;
                    var hasReplacement = f.Type == ProteinFeatureType.MonomerSubstitution && !string.IsNullOrEmpty(f.ReplacementSequence);
                    var alwaysPresent = f.IsAlwaysPresent;

                    if (((singleResidue && modifiedResidue) || (singleResidue && featuredProtein)) && !alwaysPresent)
                    {
                        modsPerIndex[f.StartIndex]++;
                    }
                    if (singleResidue && hasReplacement)
                    {
                        swapCount++;
                    }
                }
            }

            for (int i = 0; i < modsPerIndex.Length; i++)
            {
                proteoformCount *= (modsPerIndex[i] + 1);
            }

            if (swapCount > 0)
            {
                proteoformCount *= swapCount + 1;
            }

            // The first residue view model takes precedence over Sequence whenever the collection
            // exists. A model whose residues start with "M" doubles the count even when the
            // isoform passed in starts with another residue.
            if (AminoAcidViewModels != null)
            {
                if (AminoAcidViewModels[0] != null)
                {
                    ProteoformCount = AminoAcidViewModels[0].Symbol != "M" ? proteoformCount : proteoformCount * 2;
                }
                else
                {
                    ProteoformCount = proteoformCount;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(this.Sequence))
                {
                    if (this.Sequence.Length > 0)
                    {
                        ProteoformCount = this.Sequence[0] != 'M' ? proteoformCount : proteoformCount * 2;
                    }
                }
                else
                {
                    ProteoformCount = proteoformCount;
                }
            }
        }
        #endregion Other Public Methods

        #region Models

        /// <summary>
        /// The <see cref="OriginalIsoformViewModel" /> property's name.
        /// </summary>
        public const string OriginalIsoformViewModelPropertyName = "OriginalIsoformViewModel";

        /// <summary>
        /// Create sets this to the instance itself. The setter compares by reference, so assigning
        /// the same object again raises no notification.
        /// </summary>
        private IsoformViewModel _originalIsoformViewModel = null;

        /// <summary>
        /// Gets or sets the Model.
        /// </summary>
        public IsoformViewModel OriginalIsoformViewModel
        {
            get
            {
                return _originalIsoformViewModel;
            }

            set
            {
                if (_originalIsoformViewModel == value)
                {
                    return;
                }

                _originalIsoformViewModel = value;
                RaisePropertyChanged(OriginalIsoformViewModelPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedStandardModifications" /> property's name.
        /// </summary>
        public const string SelectedStandardModificationsPropertyName = "SelectedStandardModifications";

        /// <summary>
        /// Expected to hold only PointModificationRoleViewModel items, because the setter casts
        /// each element to that type.
        /// </summary>
        private IEnumerable _selectedStandardModifications = null;

        /// <summary>
        /// Gets or sets the SelectedStandardModifications.
        /// </summary>
        public IEnumerable SelectedStandardModifications
        {
            get
            {
                return _selectedStandardModifications;
            }

            set
            {
                // Reads ModificationsForSelection and discards the value. This also requires
                // SelectedAminoAcidViewModel to be set before any selection change.
                _ = SelectedAminoAcidViewModel.ModificationsForSelection;

                // Uses reference comparison. Assigning the same collection instance again returns
                // here without re-running the rules below, even if selections inside it changed.
                if (_selectedStandardModifications == value)
                {
                    return;
                }

                _selectedStandardModifications = value;

                //Handles mutually exclusive mod buttons
                {
                    var alwaysPresentSelected = false;
                    var count = 0;

                    if (_selectedStandardModifications != null)
                    {
                        foreach (var v in _selectedStandardModifications)
                        {
                            if (((PointModificationRoleViewModel)v).IsSelected)
                            {
                                count++;
                            }
                        }
                    }
                    // With two or more standard mods selected on one residue, none may be always
                    // present, so the flag is cleared and its checkbox disabled on every item.
                    // With zero or one selected, the checkbox is re-enabled and any always-present
                    // item is noted.
                    if (count > 1)
                    {
                        if (_selectedStandardModifications != null)
                        {
                            foreach (PointModificationRoleViewModel v in _selectedStandardModifications)
                            {
                                v.IsAlwaysPresent = false;
                                v.IsAlwaysPresentIsEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        if (_selectedStandardModifications != null)
                        {
                            foreach (PointModificationRoleViewModel v in _selectedStandardModifications)
                            {
                                v.IsAlwaysPresentIsEnabled = true;
                                if (v.IsAlwaysPresent)
                                {
                                    alwaysPresentSelected = true;
                                }
                            }
                        }
                    }

                    // Custom modifications are checked as well, because an always-present custom
                    // mod on this residue must keep the standard list locked even when no standard
                    // mod is always present.
                    bool alwaysPresentSelectedCustom = false;

                    foreach (var v in SelectedAminoAcidViewModel.CustomModificationCollection)
                    {
                        if (v.IsAlwaysPresent)
                        {
                            alwaysPresentSelectedCustom = true;
                        }
                    }

                    // An always-present standard mod excludes custom mods and other standard mods
                    // on the residue. Custom mods are unselected and disabled, single-residue
                    // features at this residue are dropped before the handler re-adds the current
                    // selection, and adding custom masses is blocked.
                    if (alwaysPresentSelected)
                    {
                        // Selecting always present after selecting a modification but not always present destroys features from those modifications
                        UnselectAndDisableCustomModifications();

                        // The filter keeps every feature not at this residue, plus
                        // multi-residue features at this index.
                        var features = CurrentProteinFeatures.Where(x => x.StartIndex != SelectedAminoAcid.IonNumber - 1 || (x.StartIndex == x.EndIndex) == false).ToList();
                        CurrentProteinFeatures = features;

                        if (SelectedAminoAcidViewModel.SelectedModificationsCollection == null)
                        {
                            // Ensures the collection exists, since
                            // HandleModificationSelectionChanged clears and refills it.
                            SelectedAminoAcidViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>();
                        }

                        CanAddCustomMassModification = false;
                    }
                    else if (!alwaysPresentSelectedCustom)
                    {
                        // Everything is re-enabled only when neither list has an always-present
                        // choice. If only a custom mod is always present, the locks set by the
                        // custom setter stay in place.
                        EnsureEnableModificationsEnabled();
                    }

                    // Rebuilds this residue's PTM features, colour brush and proteoform count from
                    // the new selection. Both property names are then raised because the enabled
                    // state of either list may have changed.
                    HandleModificationSelectionChanged(SelectedStandardModifications);

                    RaisePropertyChanged(SelectedCustomModificationsPropertyName);
                    RaisePropertyChanged(SelectedStandardModificationsPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SelectedCustomModifications" /> property's name.
        /// </summary>
        public const string SelectedCustomModificationsPropertyName = "SelectedCustomModifications";

        /// <summary>
        /// Expected to hold only CustomModificationViewModel items, because the setter casts each
        /// element to that type.
        /// </summary>
        private IEnumerable _selectedCustomModifications = null;

        /// <summary>
        /// Gets or sets the SelectedCustomModifications.
        /// </summary>
        public IEnumerable SelectedCustomModifications
        {
            get
            {
                return _selectedCustomModifications;
            }

            // Mirrors the SelectedStandardModifications setter with the roles of the two lists
            // swapped.
            set
            {
                if (_selectedCustomModifications == value)
                {
                    return;
                }

                _selectedCustomModifications = value;

                //Handles mutually exclusive mod buttons
                {
                    var count = 0;
                    bool alwaysPresentSelected = false;
                    if (_selectedCustomModifications != null)
                    {
                        foreach (var v in _selectedCustomModifications)
                        {
                            if (((CustomModificationViewModel)v).IsSelected)
                            {
                                count++;
                            }
                        }
                    }
                    // Suppose a second custom mod is selected while the first is marked always
                    // present. The mark is cleared and the always-present checkbox disabled on
                    // both.
                    if (count > 1)
                    {
                        if (_selectedCustomModifications != null)
                        {
                            foreach (CustomModificationViewModel v in _selectedCustomModifications)
                            {
                                v.IsAlwaysPresent = false;
                                v.IsAlwaysPresentIsEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        if (_selectedCustomModifications != null)
                        {
                            foreach (CustomModificationViewModel v in _selectedCustomModifications)
                            {
                                v.IsAlwaysPresentIsEnabled = true;
                                if (v.IsAlwaysPresent)
                                {
                                    alwaysPresentSelected = true;
                                }
                            }
                        }
                    }

                    bool alwaysPresentSelectedModifications = false;

                    // Checks every standard mod offered for the residue for the always-present
                    // flag, whether selected or not.
                    foreach (var v in SelectedAminoAcidViewModel.ModificationsForSelection)
                    {
                        if (v.IsAlwaysPresent)
                        {
                            alwaysPresentSelectedModifications = true;
                        }
                    }

                    // An always-present custom mod unselects and disables every standard mod, and
                    // any custom mod not marked always present.
                    if (alwaysPresentSelected)
                    {
                        // Selecting always present after selecting a modification but not always present destroys features from those modifications
                        UnselectAndDisableStandardModifications();

                        // With IonNumber 5 this is residue index 4. A PTM spanning 4..4 is
                        // removed, while a cleavage spanning 4..9 or a PTM at 3..3 is kept.
                        var features = CurrentProteinFeatures.Where(x => x.StartIndex != SelectedAminoAcid.IonNumber - 1 || (x.StartIndex == x.EndIndex) == false).ToList();
                        CurrentProteinFeatures = features;

                        if (SelectedAminoAcidViewModel.SelectedModificationsCollection == null)
                        {
                            SelectedAminoAcidViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>();
                        }

                        CanAddCustomMassModification = false;
                    }
                    else if (!alwaysPresentSelectedModifications)
                    {
                        EnsureEnableModificationsEnabled();
                    }

                    // Custom features are not added back to CurrentProteinFeatures here. The
                    // handler only rebuilds the selected list, colour, disulfide bonds and count.
                    HandleCustomModificationSelectionChanged();

                    RaisePropertyChanged(SelectedCustomModificationsPropertyName);
                    RaisePropertyChanged(SelectedStandardModificationsPropertyName);
                }
            }
        }

        /// <summary>
        /// Used when an always-present custom mod is chosen. Every standard mod is unselected and
        /// disabled, and so is every custom mod except those marked always present, which are left
        /// as they are.
        /// </summary>
        private void UnselectAndDisableStandardModifications()
        {
            foreach (var v in SelectedAminoAcidViewModel.ModificationsForSelection)
            {
                v.IsSelected = false;
                v.IsAlwaysPresentIsEnabled = false;
                v.IsEnabled = false;
            }
            foreach (var v in SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                if (!v.IsAlwaysPresent)
                {
                    v.IsSelected = false;
                    v.IsAlwaysPresentIsEnabled = false;
                    v.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Counterpart used when an always-present standard mod is chosen. All custom mods are
        /// unselected and disabled, and so is every standard mod not marked always present.
        /// </summary>
        private void UnselectAndDisableCustomModifications()
        {
            foreach (var v in SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                v.IsSelected = false;
                v.IsAlwaysPresentIsEnabled = false;
                v.IsEnabled = false;
            }
            foreach (var v in SelectedAminoAcidViewModel.ModificationsForSelection)
            {
                if (!v.IsAlwaysPresent)
                {
                    v.IsSelected = false;
                    v.IsAlwaysPresentIsEnabled = false;
                    v.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Re-enables every standard and custom mod on the selected residue and allows adding
        /// custom masses again. Selections are left unchanged.
        /// </summary>
        private void EnsureEnableModificationsEnabled()
        {
            foreach (var v in SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                v.IsAlwaysPresentIsEnabled = true;
                v.IsEnabled = true;
            }
            foreach (var v in SelectedAminoAcidViewModel.ModificationsForSelection)
            {
                v.IsAlwaysPresentIsEnabled = true;
                v.IsEnabled = true;
            }
            CanAddCustomMassModification = true;
        }

        /// <summary>
        /// Rebuilds the selected residue's list of chosen custom mods from
        /// SelectedCustomModifications and recolours the residue. When any chosen custom mod is
        /// always present, it drops disulfide bonds touching the residue. The selected count is
        /// taken from the whole CustomModificationCollection, not just the current selection list.
        /// </summary>
        public void HandleCustomModificationSelectionChanged()
        {
            SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Clear();

            if (SelectedCustomModifications != null)
            {
                foreach (CustomModificationViewModel cmvm in SelectedCustomModifications)
                {
                    if (cmvm.IsSelected)
                    {
                        SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(cmvm);
                    }
                }
            }

            if (SelectedAminoAcid != null)
            {
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
            }

            if (SelectedAminoAcidViewModel.SelectedCustomModificationCollection != null)
            {
                if (SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent))
                {
                    var toKeep = new Collection<RangeModificationViewModel>();
                    foreach (RangeModificationViewModel disulfideBond in DisulfideBonds)
                    {
                        // Bonds hold 1-based positions and residue indexes are 0-based. For
                        // residue Index 4, any bond starting or ending at 5 is removed, such as
                        // 5–40 or 12–5.
                        if (disulfideBond.StartIndex != SelectedAminoAcidViewModel.Index + 1 && disulfideBond.EndIndex != SelectedAminoAcidViewModel.Index + 1)
                        {
                            toKeep.Add(disulfideBond);
                        }
                    }

                    // The list is cleared and refilled in place, so anything bound to
                    // DisulfideBonds keeps the same collection instance.
                    DisulfideBonds.Clear();
                    DisulfideBonds.AddRange(toKeep);
                }
            }

            // Runs after the selections and bonds are settled, so the count reflects them.
            UpdateProteoformCount();
            RaisePropertyChanged(SelectedAminoAcidPropertyName);

            SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected).Count();
        }

        /// <summary>
        /// Applies the selected residue's standard-mod selection to CurrentProteinFeatures, its
        /// Modifications list, its colour brush and SelectedModificationsCollection. It then
        /// removes disulfide bonds on every residue that has an always-present standard mod and
        /// recounts proteoforms. Nothing happens at all when SelectedModificationRoleViewModel is
        /// null.
        /// </summary>
        private void HandleModificationSelectionChanged(IEnumerable selectedModifications)
        {
            if (SelectedModificationRoleViewModel == null)
            {
                return;
            }

            if (SelectedAminoAcid != null)
            {
                var selectedModificationRoleViewModels = new List<PointModificationRoleViewModel>();
                if (SelectedStandardModifications != null)
                {
                    var features = new List<IProteinFeature>();
                    if (CurrentProteinFeatures != null)
                    {
                        // Old single-residue features at this residue are removed, then one PTM
                        // per selected item is appended at IonNumber - 1, so repeated calls do not
                        // duplicate PTMs.
                        features = CurrentProteinFeatures.Where(x => x.StartIndex != SelectedAminoAcid.IonNumber - 1 || (x.StartIndex == x.EndIndex) == false).ToList();
                    }

                    foreach (PointModificationRoleViewModel v in SelectedStandardModifications)
                    {
                        if (v.IsSelected)
                        {
                            selectedModificationRoleViewModels.Add(v);

                            features.Add(ProteinFeature.CreatePtm(SelectedAminoAcid.IonNumber - 1, v.Modification.ModificationSetId, v.Modification.ModificationId, 1, null, v.IsAlwaysPresent));
                        }
                    }

                    CurrentProteinFeatures = features;
                }
                else
                {
                    var features = new List<IProteinFeature>();
                    if (CurrentProteinFeatures != null)
                    {
                        // With no selection list, every feature starting at this residue is
                        // removed, multi-residue ones included, unlike the branch above.
                        features = CurrentProteinFeatures.Where(x => x.StartIndex != (SelectedAminoAcid.IonNumber - 1)).ToList();
                    }

                    CurrentProteinFeatures = features;
                }

                // Modifications is replaced by a fresh list holding just the chosen modifications.
                SelectedAminoAcid.Modifications = new List<IHasName>();
                SelectedAminoAcid.Modifications.AddRange(selectedModificationRoleViewModels.Select(x => x.Modification));
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);

                if (SelectedAminoAcidViewModel.SelectedModificationsCollection == null)
                {
                    SelectedAminoAcidViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>();
                }

                // The existing collection is cleared and refilled rather than replaced, so
                // bindings keep the same instance.
                SelectedAminoAcidViewModel.SelectedModificationsCollection.Clear();

                foreach (PointModificationRoleViewModel mod in selectedModificationRoleViewModels)
                {
                    SelectedAminoAcidViewModel.SelectedModificationsCollection.Add(mod);
                }
            }

            foreach (var v in AminoAcidViewModels)
            {
                if (v.ModificationLists != null && v is AminoAcidViewModel)
                {
                    // Checks each residue's offered standard mods for the always-present flag,
                    // selected or not. Any disulfide bond touching such a residue is stripped,
                    // using the same 1-based comparison as the custom handler.
                    if (v.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                    {
                        var toKeep = new Collection<RangeModificationViewModel>();
                        foreach (RangeModificationViewModel disulfideBond in DisulfideBonds)
                        {
                            if (disulfideBond.StartIndex != v.Index + 1 && disulfideBond.EndIndex != v.Index + 1)
                            {
                                toKeep.Add(disulfideBond);
                            }
                        }

                        DisulfideBonds.Clear();
                        DisulfideBonds.AddRange(toKeep);
                    }
                }
            }

            UpdateProteoformCount();
            SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
            RaisePropertyChanged(SelectedAminoAcidPropertyName);

            // The count covers all selected standard mods of the residue, always-present ones
            // included.
            SelectedAminoAcidViewModel.SelectedModificationsCollectionCount = SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected).Count();
        }

        /// <summary>
        /// The <see cref="SelectedRangeModifications" /> property's name.
        /// </summary>
        public const string SelectedRangeModificationsPropertyName = "SelectedRangeModifications";

        private IEnumerable _selectedRangeModifications = null;

        /// <summary>
        /// Gets or sets the SelectedRangeModifications.
        /// </summary>
        public IEnumerable SelectedRangeModifications
        {
            get
            {
                return _selectedRangeModifications;
            }

            // Any non-null assignment re-runs HandleModificationSelectionChanged, which rebuilds
            // the selected residue's PTM features, brush and proteoform count. Assigning null only
            // stores the value and notifies.
            set
            {
                if (_selectedRangeModifications == value)
                {
                    return;
                }

                _selectedRangeModifications = value;
                RaisePropertyChanged(SelectedRangeModificationsPropertyName);

                if (_selectedRangeModifications != null)
                {
                    HandleModificationSelectionChanged(SelectedRangeModifications);
                }
            }
        }

        /// <summary>
        /// The <see cref="Accession" /> property's name.
        /// </summary>
        public const string AccessionPropertyName = "Accession";

        /// <summary>
        /// Drives the canonical flag in the Create*ProteinEntry methods: a hyphen anywhere in the
        /// accession marks the isoform as non-canonical.
        /// </summary>
        private string _accession = null;

        /// <summary>
        /// Sets and gets the Accession property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string Accession
        {
            get
            {
                return _accession;
            }

            set
            {
                if (_accession == value)
                {
                    return;
                }

                _accession = value;
                RaisePropertyChanged(AccessionPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="HasError" /> property's name.
        /// </summary>
        public const string HasErrorPropertyName = "HasError";

        private bool _hasError = false;

        /// <summary>
        /// Sets and gets the HasError property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool HasError
        {
            get
            {
                return _hasError;
            }

            set
            {
                if (_hasError == value)
                {
                    return;
                }

                _hasError = value;
                RaisePropertyChanged(HasErrorPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="DisplayColor" /> property's name.
        /// </summary>
        public const string DisplayColorPropertyName = "DisplayColor";

        private string _displayColor = null;

        /// <summary>
        /// Sets and gets the DisplayColor property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string DisplayColor
        {
            get
            {
                return _displayColor;
            }

            set
            {
                if (_displayColor == value)
                {
                    return;
                }

                _displayColor = value;
                RaisePropertyChanged(DisplayColorPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ToolTipText" /> property's name.
        /// </summary>
        public const string ToolTipTextPropertyName = "ToolTipText";

        private string _toolTipText = null;

        /// <summary>
        /// Sets and gets the ToolTipText property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return _toolTipText;
            }

            set
            {
                if (_toolTipText == value)
                {
                    return;
                }

                _toolTipText = value;
                RaisePropertyChanged(ToolTipTextPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ErrorMessage" /> property's name.
        /// </summary>
        public const string ErrorMessagePropertyName = "ErrorMessage";

        private bool _errorMessage = false;

        /// <summary>
        /// Sets and gets the ErrorMessage property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                if (_errorMessage == value)
                {
                    return;
                }

                _errorMessage = value;
                RaisePropertyChanged(ErrorMessagePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Description" /> property's name.
        /// </summary>
        public const string DescriptionPropertyName = "Description";

        /// <summary>
        /// Set by Create from the isoform and entry descriptions, and copied into both the new
        /// entry and its isoform by the Create*ProteinEntry methods.
        /// </summary>
        private string _description = null;

        /// <summary>
        /// Sets and gets the Description property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(DescriptionPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="BaseMass" /> property's name.
        /// </summary>
        public const string BaseMassPropertyName = "BaseMass";

        private string _baseMass = null;

        /// <summary>
        /// Sets and gets the BaseMass property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string BaseMass
        {
            get
            {
                return _baseMass;
            }

            set
            {
                if (_baseMass == value)
                {
                    return;
                }

                _baseMass = value;
                RaisePropertyChanged(BaseMassPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ProteinEntry" /> property's name.
        /// </summary>
        public const string ProteinEntryPropertyName = "ProteinEntry";

        private ProteinEntry _proteinEntry = null;

        /// <summary>
        /// Gets or sets the ProteinEntry.
        /// </summary>
        public ProteinEntry ProteinEntry
        {
            get
            {
                return _proteinEntry;
            }

            set
            {
                if (_proteinEntry == value)
                {
                    return;
                }

                _proteinEntry = value;
                RaisePropertyChanged(ProteinEntryPropertyName);
            }
        }

        /// <summary>
        /// A protein info control shows 25 residues per row until a different value is assigned.
        /// </summary>
        private int _itemsPerRow = 25;

        /// <summary>
        /// Items Per row in protein info control.
        /// </summary>
        public int ItemsPerRow
        {
            get
            {
                return _itemsPerRow;
            }

            set
            {
                if (_itemsPerRow == value)
                {
                    return;
                }

                _itemsPerRow = value;
                RaisePropertyChanged(ItemsPerRowPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ItemsPerRow" /> property's name.
        /// </summary>
        public const string ItemsPerRowPropertyName = "ItemsPerRow";

        /// <summary>
        /// The <see cref="SelectedCustomModification" /> property's name.
        /// </summary>
        public const string SelectedCustomModificationPropertyName = "SelectedCustomModification";

        private CustomModificationViewModel _selectedCustomModification = null;

        /// <summary>
        /// Gets or sets the SelectedCustomModification.
        /// </summary>
        public CustomModificationViewModel SelectedCustomModification
        {
            get
            {
                return _selectedCustomModification;
            }

            set
            {
                if (_selectedCustomModification == value)
                {
                    return;
                }

                _selectedCustomModification = value;
                RaisePropertyChanged(SelectedCustomModificationPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedGlycanModification" /> property's name.
        /// </summary>
        public const string SelectedGlycanModificationPropertyName = "SelectedGlycanModification";

        private GlycanModification _selectedGlycanModification = null;

        /// <summary>
        /// Gets or sets the SelectedGlycanModification.
        /// </summary>
        public GlycanModification SelectedGlycanModification
        {
            get
            {
                return _selectedGlycanModification;
            }

            set
            {
                if (_selectedGlycanModification == value)
                {
                    return;
                }

                _selectedGlycanModification = value;
                RaisePropertyChanged(SelectedGlycanModificationPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ProteoformViewModels" /> property's name.
        /// </summary>
        public const string ProteoformViewModelsPropertyName = "ProteoformViewModels";

        private ObservableCollection<ProteoformViewModel> _proteoformViewModels = null;

        /// <summary>
        /// Gets or sets the ProteoformViewModels.
        /// </summary>
        public ObservableCollection<ProteoformViewModel> ProteoformViewModels
        {
            get
            {
                return _proteoformViewModels;
            }

            set
            {
                if (_proteoformViewModels == value)
                {
                    return;
                }

                _proteoformViewModels = value;
                RaisePropertyChanged(ProteoformViewModelsPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ExpandedProteoformCount" /> property's name.
        /// </summary>
        public const string ExpandedProteoformCountPropertyName = "ExpandedProteoformCount";

        /// <summary>
        /// A BigInteger, like the computed proteoform counts, so products of many per-residue
        /// factors stay exact. It starts at 0 rather than 1.
        /// </summary>
        private BigInteger _expandedProteoformCount = 0;

        /// <summary>
        /// Sets and gets the ExpandedProteoformCount property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public BigInteger ExpandedProteoformCount
        {
            get
            {
                return _expandedProteoformCount;
            }

            set
            {
                if (_expandedProteoformCount == value)
                {
                    return;
                }

                _expandedProteoformCount = value;
                RaisePropertyChanged(ExpandedProteoformCountPropertyName);
            }
        }
        #endregion Models
    }
}
