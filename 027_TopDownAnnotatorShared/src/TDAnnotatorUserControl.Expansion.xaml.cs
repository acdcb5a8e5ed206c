/*
 * Expands one isoform into candidate proteoforms and adds them to that isoform's list as
 * ProForma-backed view models. ExpandCombinedIsoform runs a first candidate enumeration so the
 * expansion dialog can show a count. Only if the user confirms does it enumerate again from the
 * dialog's isoform copy. It then labels each candidate's alterations and disulfides, turns it into
 * ProForma text with GenerateProformaChemicalProteoform, skips ProForma strings already listed,
 * and switches the control to proteoform view. ConvertChemicalProteoform builds ProForma text from
 * a modification list alone.
 */
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using TopDown.Digestion;
using TopDown.Proteomics;
using TopDown;
using static TopDown.Proteomics.IChemicalProteoform;
using System.Collections.ObjectModel;
using System.Numerics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Biochemistry;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Tools;
using System.Security.Cryptography;
using TopDownProteomics.ProForma;
using TopDown.Biochemistry;
using System.IO;
using System.Data;
using Microsoft.Win32;
using System.Windows.Automation.Peers;
using System.Diagnostics;
using TopDown.Search;
using TopDownProteomics;
using IO = TopDown.IO;

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl : UserControl
    {
        #region Expansion

        /// <summary>
        /// Runs two expansions: a preview count before the dialog and the real candidate list after
        /// it. Any exception, including one from First() or a cast, is caught at the end and shown
        /// in message boxes, so a failure part way leaves any view models added so far in place.
        /// </summary>
        private void ExpandCombinedIsoform(IsoformViewModel isoformViewModel)
        {
            try
            {
                //Set up for Expansion
                HashSet<string> excludedIsoformViewModels = new HashSet<string>();
                foreach (var proteoformViewModel in isoformViewModel.ProteoformViewModels)
                {
                    excludedIsoformViewModels.Add(proteoformViewModel.ProformaChemicalProteoform.Proforma);
                }

                var viewModel = new ProteoformExpansionViewModel();
                viewModel.ProteoformExpansionParametersViewModel = _proteoformExpansionParametersViewModel;
                // The dialog and the confirmed expansion both work on the object returned by
                // CopyIsoformViewModel. The incoming isoformViewModel is written only after
                // confirmation: its proteoform list, counts and UI state.
                viewModel.IsoformViewModel = CopyIsoformViewModel(isoformViewModel);
                viewModel.InformationProvider = _provider;
                var proteinEntry = viewModel.IsoformViewModel.CreateProteinEntry(false);
                // First() throws on an entry with no isoforms, and the cast throws if that isoform
                // is not a ProteinIsoform; both land in the catch block.
                var proteinIsoforms = new List<TopDown.Proteomics.ProteinIsoform> { (ProteinIsoform)proteinEntry.Isoforms.First() };
                {
                    var digestionParameters = new CandidateIsoformSequenceGenerator.Parameters(_proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform, _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform, _proteoformExpansionParametersViewModel.MaximumMassToSearch);
                    // This preview expander uses a 100 ppm tolerance and the per-isoform and
                    // per-proteoform limits from the shared parameters view model.
                    var expander = new CandidateProteoformExpander(new CandidateIsoformSequenceGenerator(InformationProvider, proteinIsoforms, digestionParameters), _provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(100, MassUnit.ppm), maximumPtmsPerProteoform: _proteoformExpansionParametersViewModel.MaximumPTMsPerProteoform));
                    var proteoforms = expander.GetCandidates(null);
                    viewModel.ProteoformCount = 0;
                    // Count() enumerates every candidate, so the preview costs a full expansion.
                    viewModel.ProteoformCount = proteoforms.Count();
                    // The warning appears only above 10000; exactly 10000 candidates shows no
                    // warning.
                    if (viewModel.ProteoformCount > 10000)
                    {
                        viewModel.DisplayProteoformCountWarning = true;
                    }
                    else
                    {
                        viewModel.DisplayProteoformCountWarning = false;
                    }

                    var dialog = CreateDialog<TopDown.Annotator.Shared.Dialogs.ProteoformExpansionDialog>(Window.GetWindow(this), viewModel);
                    // ShowDialog returns a nullable bool, so both false and null (cancel or close)
                    // leave the isoform untouched.
                    if (dialog.ShowDialog() == true)
                    {
                        if (isoformViewModel.ProteoformViewModels == null)
                        {
                            // For a fresh list these counts are 0 shown and ProteoformCount
                            // excluded; they are set again after the candidates are added.
                            isoformViewModel.ProteoformViewModels = new ObservableCollection<ProteoformViewModel>();

                            //Set Numbers
                            SetIsoformProteoformCount(isoformViewModel.ProteoformViewModels.Count);
                            SetExcludedIsoformProteoformCount(isoformViewModel.ProteoformCount - isoformViewModel.ProteoformViewModels.Count);
                            isoformViewModel.ExpandedProteoformCount = isoformViewModel.ProteoformViewModels.Count;
                        }
                        // Create Combination
                        var provider = _provider;
                        // The confirmed expansion is built from the dialog's copy, so parameters
                        // or features edited in the dialog take effect here.
                        var newIsoformViewModel = viewModel.IsoformViewModel.CreateExpansionProteinEntry();


                        List<IProteinFeature> disulfidProteinFeatures = new List<IProteinFeature>();
                        //Disulfides List
                        if (viewModel.IsoformViewModel.DisulfideBonds != null)
                        {
                            foreach (var item in viewModel.IsoformViewModel.DisulfideBonds)
                            {
                                // Dialog bond positions are 1-based and inclusive. For a
                                // 50-residue sequence, 3–50 passes and becomes 2–49; 0–5 or 10–4
                                // is skipped, with one message box per bad bond.
                                if ((item.StartIndex < 1) || (item.StartIndex > item.EndIndex) || (item.EndIndex > viewModel.IsoformViewModel.Sequence.Length))
                                {
                                    System.Windows.MessageBox.Show("Range Feature skipped because of problem with indexes");
                                    continue;
                                }
                                // The bonds are stored 0-based in isoform coordinates, matching
                                // the feature indices compared against each candidate below.
                                disulfidProteinFeatures.Add(ProteinFeature.CreateDisulfideBond(item.StartIndex - 1, item.EndIndex - 1));
                            }
                        }

                        var proteinIsoformss = new List<ProteinIsoform> { (ProteinIsoform)newIsoformViewModel.Isoforms.First() };
                        {
                            var digestionParameters2 = new CandidateIsoformSequenceGenerator.Parameters(_proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform, _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform, _proteoformExpansionParametersViewModel.MaximumMassToSearch);
                            var expander2 = new CandidateProteoformExpander(new CandidateIsoformSequenceGenerator(provider, proteinIsoformss, digestionParameters2), provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(100, MassUnit.ppm)));
                            expander2.GetNumProteoformsInDatabase();
                            var proteoforms2 = expander2.GetCandidates(null);
                            int count = proteoforms2.Count();

                            foreach (var candidateProteoform in proteoforms2)
                            {
                                // Feature Modifications
                                HashSet<string> proteoformPostProcessedAlterations = new HashSet<string>();
                                if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures != null)
                                {
                                    // Replacement labels read the original residue, its 1-based
                                    // position relative to the proteoform start, then the
                                    // replacement. An isoform residue 'K' at index 24 with
                                    // proteoform StartIndex 20 and replacement "R" gives "K5R".
                                    if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(pf => pf.ReplacementSequence != null).Count() > 0)
                                    {
                                        foreach (var ia in candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(pf => pf.ReplacementSequence != null))
                                        {
                                            proteoformPostProcessedAlterations.Add($"{candidateProteoform.Proteoform.BiologicalProteoform.Isoform.Sequence[ia.StartIndex]}{ia.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex + 1}{ia.ReplacementSequence}");
                                        }
                                    }

                                    //Cleavage Features
                                    if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(pf => pf.Type == ProteinFeatureType.Propeptide).Count() > 0)
                                    {
                                        foreach (var ib in candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(pf => pf.Type == ProteinFeatureType.Propeptide))
                                        {
                                            // The propeptide start is clamped to the proteoform
                                            // start, and both ends are printed 1-based in isoform
                                            // coordinates. A propeptide 0–19 on a proteoform
                                            // starting at 5 gives "P:6-20".
                                            var startIndex = ib.StartIndex >= candidateProteoform.Proteoform.BiologicalProteoform.StartIndex ? ib.StartIndex : candidateProteoform.Proteoform.BiologicalProteoform.StartIndex;
                                            proteoformPostProcessedAlterations.Add($"P:{startIndex + 1}-{ib.EndIndex + 1}");
                                        }
                                    }

                                    //Extension Features
                                    if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(pf => pf.Type == ProteinFeatureType.Extended).Count() > 0)
                                    {
                                        foreach (var ic in candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(pf => pf.Type == ProteinFeatureType.Extended))
                                        {
                                            // Extension labels use 1-based isoform coordinates
                                            // without clamping.
                                            proteoformPostProcessedAlterations.Add($"E:{ic.StartIndex + 1}-{ic.EndIndex + 1}");
                                        }
                                    }
                                }

                                //Disulfides
                                List<IProteinFeature> proteoformPostProcessedDithiols = new List<IProteinFeature>();
                                if (disulfidProteinFeatures.Count > 0) //find disulfides
                                {
                                    // Only bonds whose two ends both fall inside the proteoform's
                                    // StartIndex..EndIndex range (inclusive) are considered.
                                    var proteoformDisulfideRange = disulfidProteinFeatures.Where(item => ((item.StartIndex >= candidateProteoform.Proteoform.BiologicalProteoform.StartIndex) && (item.EndIndex <= candidateProteoform.Proteoform.BiologicalProteoform.EndIndex)));
                                    foreach (var id in proteoformDisulfideRange)
                                    {
                                        //check for cystiens
                                        if (candidateProteoform.Proteoform.Sequence[id.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex] == 'C' && candidateProteoform.Proteoform.Sequence[id.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex] == 'C')
                                        {
                                            // The kept bond is re-based to proteoform coordinates,
                                            // 0-based for the feature and 1-based for the label;
                                            // the example above yields feature 4–24 and label
                                            // "D:5-25".
                                            proteoformPostProcessedDithiols.Add(ProteinFeature.CreateDisulfideBond(id.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex, id.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex));
                                            proteoformPostProcessedAlterations.Add($"D:{id.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex + 1}-{id.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex + 1}");
                                        }
                                    }
                                }

                                var proforma = GenerateProformaChemicalProteoform(candidateProteoform);
                                // Duplicates are found by exact ProForma string against the whole
                                // list, which includes view models that existed before and ones
                                // added earlier in this loop.
                                if (isoformViewModel.ProteoformViewModels.Where(item => item.ProformaChemicalProteoform.Proforma == proforma.Proforma).Count() == 0)
                                {
                                    // This is the monoisotopic mass of the bare sequence; the
                                    // modified masses come from
                                    // GenerateProformaChemicalProteoform.
                                    double unmodifiedMass = TopDown.Tools.ProteomicsUtilityExtended.GetUnmodifiedSequenceMass(candidateProteoform.Proteoform.Sequence, _provider).GetMass(MassType.Monoisotopic);
                                    var item = new ProteoformViewModel(proforma,
                                    candidateProteoform.Proteoform.Sequence,
                                    unmodifiedMass,
                                    isoformViewModel.Mass,
                                    candidateProteoform.Proteoform.Modifications,
                                    proteoformPostProcessedDithiols,
                                    _provider,
                                    String.Join(",", proteoformPostProcessedAlterations));
                                    isoformViewModel.ProteoformViewModels.Add(item);
                                }
                            }
                        }
                        //Set Numbers
                        SetIsoformProteoformCount(isoformViewModel.ProteoformViewModels.Count);
                        // Excluded count is clamped to zero. A ProteoformCount of 12 with 15 view
                        // models gives −3, shown as 0.
                        var excludedCount = isoformViewModel.ProteoformCount - isoformViewModel.ProteoformViewModels.Count;
                        SetExcludedIsoformProteoformCount(excludedCount >= 1 ? excludedCount : 0);
                        isoformViewModel.ExpandedProteoformCount = isoformViewModel.ProteoformViewModels.Count;
                        // First() throws if the list is still empty, so the UI switch below then
                        // does not run and the error appears in the message boxes instead.
                        SelectedProteoformViewModel = isoformViewModel.ProteoformViewModels.First();
                        // These steps switch the control from isoform view to proteoform view
                        // after a successful expansion.
                        toggleMode.IsChecked = false;
                        IsoformGridRowSpan = "2";
                        ShowIsoform = "Hidden";
                        ShowIsoformRadio = "Hidden";
                        ShowProteoform = "Visible";
                        ShowProteoformRadio = "Visible";
                    }
                }
            }
            catch (Exception e)
            {
                // The message and the stack trace appear in two separate boxes, one after the
                // other.
                System.Windows.MessageBox.Show(e.Message);
                System.Windows.MessageBox.Show(e.StackTrace);
            }
        }
        /// <summary>
        /// Builds ProForma text from the candidate's residues, one tag per modified residue at its
        /// 0-based residue index, and returns it with both masses. hasModifications depends on the
        /// Modifications list, not on whether any tags were written.
        /// </summary>
        private IProformaChemicalProteoform GenerateProformaChemicalProteoform(ICandidateProteoform candidateProteoform)
        {
            IResultChemicalProteoform chemicalProteoform = candidateProteoform.Proteoform;
            Memory<IResidue> residues = candidateProteoform.Residues;
            string sequence = chemicalProteoform.Sequence.ToUpper();
            // Both masses are calculated from the same residues, including their modifications,
            // and differ only in mass type.
            double monoMass = TopDown.Tools.ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues, _provider).GetMass(MassType.Monoisotopic);
            double avgMass = TopDown.Tools.ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues, _provider).GetMass(MassType.Average);
            bool hasModifications = false;
            if ((candidateProteoform.Proteoform.Modifications != null) && (candidateProteoform.Proteoform.Modifications.Count > 0))
            {
                hasModifications = true;
            }
            var proformaTags = new List<ProFormaTag>();
            for (int i = 0; i < residues.Length; i++)
            {
                if (residues.Span[i] is not ModifiedResidue modifiedResidue)
                {
                    continue;
                }
                var modification = modifiedResidue.Modification;
                // Branches are tried in order. PSI-MOD and Unimod are matched on the residue's
                // modification set id, the custom kinds on the resolved mod. A residue matching
                // none of them gets no tag.
                modification.TryGetModification(out var mod);
                if (modification.ModificationSetId == "PSI-MOD")
                {
                    // "D5" zero-pads the id to five digits, so id 34 becomes "MOD:00034".
                    proformaTags.Add(new ProFormaTag(i, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Name, ProFormaEvidenceType.PsiMod, $"MOD:{modification.ModificationId.ToString("D5")}") }));
                }
                else if (mod.ModificationSetId == "CustomMass")
                {
                    double deltaMass = mod.GetDeltaMass(MassType.Monoisotopic);
                    // A positive or zero mass gets an explicit "+", and a negative one keeps its
                    // own "-". So 15.9949 gives "+15.9949", −18.0106 gives "-18.0106", and 0 gives
                    // "+0".
                    if (deltaMass >= 0)
                    {
                        proformaTags.Add(new ProFormaTag(i, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Info, ((IHasName)mod).Name ?? ""), new ProFormaDescriptor(ProFormaKey.Mass, $"+{deltaMass}") }));
                    }
                    else
                    {
                        proformaTags.Add(new ProFormaTag(i, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Info, ((IHasName)mod).Name ?? ""), new ProFormaDescriptor(ProFormaKey.Mass, $"{deltaMass}") }));
                    }
                }
                else if (mod.ModificationSetId == "CustomFormula")
                {
                    // The formula descriptor falls back to an empty string when no formula string
                    // is produced; the name falls back the same way in each custom branch.
                    proformaTags.Add(new ProFormaTag(i, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Info, ((IHasName)mod).Name ?? ""), new ProFormaDescriptor(ProFormaKey.Formula, ChemistryUtility.GetChemicalFormulaString(((IHasChemicalFormula)mod).GetChemicalFormula()) ?? "") }));
                }
                else if (modification.ModificationSetId == "Unimod")
                {
                    // Unimod ids are written without padding, for example "UNIMOD:35".
                    proformaTags.Add(new ProFormaTag(i, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Name, ProFormaEvidenceType.PsiMod, $"UNIMOD:{modification.ModificationId}") }));
                }
            }

            var newProFormaTerm = new ProFormaTerm(chemicalProteoform.Sequence, proformaTags);

            return new ProformaChemicalProteoform(
                new ProFormaWriter().WriteString(newProFormaTerm),
                monoMass,
                avgMass,
                hasModifications
            );
        }
        /// <summary>
        /// Builds ProForma text from a modification list, tagging each entry at its own Index. With
        /// a null list, the sequence is written with no tags. Custom entries carry only a mass or
        /// formula descriptor, without a name.
        /// </summary>
        private IProformaChemicalProteoform ConvertChemicalProteoform(IChemicalProteoform chemicalProteoform)
        {
            List<ProFormaTag> proformaTags = new List<ProFormaTag>();
            if (chemicalProteoform.Modifications != null)
            {
                foreach (var modification in chemicalProteoform.Modifications)
                {
                    modification.TryGetModification(out var mod);

                    if (modification.ModificationSetId == "PSI-MOD")
                    {
                        // PSI-MOD ids here are written without zero padding, as "MOD:34" rather
                        // than "MOD:00034".
                        proformaTags.Add(new ProFormaTag(modification.Index, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Identifier, ProFormaEvidenceType.PsiMod, $"MOD:{modification.ModificationId}") }));
                    }
                    else if (mod.ModificationSetId == "CustomMass")
                    {
                        // The signs follow the same rule as in GenerateProformaChemicalProteoform:
                        // a "+" is added for zero or positive masses.
                        double deltaMass = mod.GetDeltaMass(MassType.Monoisotopic);
                        if (deltaMass >= 0)
                        {
                            proformaTags.Add(new ProFormaTag(modification.Index, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Mass, $"+{deltaMass}") }));
                        }
                        else
                        {
                            proformaTags.Add(new ProFormaTag(modification.Index, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Mass, $"{deltaMass}") }));
                        }
                    }
                    else if (mod.ModificationSetId == "CustomFormula")
                    {
                        proformaTags.Add(new ProFormaTag(modification.Index, new ProFormaDescriptor[] { new ProFormaDescriptor(ProFormaKey.Formula, ChemistryUtility.GetChemicalFormulaString(((IHasChemicalFormula)mod).GetChemicalFormula()) ?? "") }));
                    }
                }
            }

            var newProFormaTerm = new ProFormaTerm(chemicalProteoform.Sequence, proformaTags);

            return new ProformaChemicalProteoform(
                new ProFormaWriter().WriteString(newProFormaTerm),
                1,//Mass not needed
                1,//Mass not needed
                false //Mass not needed
            );
        }

        private void RemoveCustomPtmCommandAux()
        {

        }


        #endregion
    }
}
