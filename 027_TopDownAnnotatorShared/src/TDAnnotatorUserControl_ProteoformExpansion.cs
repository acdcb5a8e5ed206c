/*
 * Lets the user expand one isoform into candidate proteoforms and adds the accepted results to
 * that isoform's proteoform list. The expansion runs twice with the same limits. The first run
 * builds a preview from the isoform returned by CopyIsoformViewModel and counts its candidates for
 * the dialog. If the dialog is accepted, the second run builds from that view model's possibly
 * edited state. Each candidate gets feature labels, disulfide bonds mapped onto its own sequence,
 * a ProForma proteoform and its unmodified mass. Candidates whose base proteoform is already
 * listed are skipped. The counts are then updated and the display switches from isoforms to
 * proteoforms.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Digestion;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using System.Windows.Controls;
using TopDownProteomics.Proteomics.PtmListLoaders;
using System.Numerics;

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl : UserControl
    {
        /// <summary>
        /// Shows the expansion dialog for isoformViewModel and, only if it is accepted, fills
        /// isoformViewModel.ProteoformViewModels and switches the grid to proteoform mode;
        /// cancelling leaves everything unchanged.
        /// </summary>
        private void ExpandIsoform(IsoformViewModel isoformViewModel)
        {
            try
            {
                ProteoformExpansionViewModel viewModel = new ProteoformExpansionViewModel();
                viewModel.ProteoformExpansionParametersViewModel = _proteoformExpansionParametersViewModel;
                // The dialog and the later accepted run read from the object returned by
                // CopyIsoformViewModel, while results are written to the passed-in
                // isoformViewModel.
                viewModel.IsoformViewModel = CopyIsoformViewModel(isoformViewModel);
                // Starts the dialog with the first residue selected; an empty sequence throws here
                // and ends up in the catch block.
                viewModel.IsoformViewModel.SelectedAminoAcid = viewModel.IsoformViewModel.SequenceDisplayInfo.Sequence[0];
                viewModel.InformationProvider = _provider;


                IProteinEntry vProteinEntry = viewModel.IsoformViewModel.CreateProteinEntry(false);
                // Only the first isoform of the generated entry is expanded.
                List<ProteinIsoform> vProteinEntryIsoforms = new List<ProteinIsoform>() { (ProteinIsoform)vProteinEntry.Isoforms.First() };

                CandidateIsoformSequenceGenerator.Parameters vGeneratorParameters;
                vGeneratorParameters = new CandidateIsoformSequenceGenerator.Parameters(_proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform, _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform, _proteoformExpansionParametersViewModel.MaximumMassToSearch, null, false, 4, true);
                // Uses the same generator and expander argument values as the accepted run below,
                // so the previewed count reflects the same per-isoform and per-proteoform limits.
                IEnumerable<ICandidateProteoform> vCandidateProteoformAnnotations = new CandidateProteoformExpander(new CandidateIsoformSequenceGenerator(InformationProvider, vProteinEntryIsoforms, vGeneratorParameters), _provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(100000), null, null, false, _proteoformExpansionParametersViewModel.MaximumPTMsPerProteoform, 4)).GetCandidates(null, null, new System.Threading.CancellationToken(), null);

                viewModel.ProteoformCount = 0;
                viewModel.ProteoformCount = vCandidateProteoformAnnotations.Count();
                // The warning appears only above 10000 candidates; exactly 10000 shows no warning.
                if (viewModel.ProteoformCount > 10000)
                {
                    viewModel.DisplayProteoformCountWarning = true;
                }
                else 
                { viewModel.DisplayProteoformCountWarning = false; }
                // The dialog is owned by the window that contains this control and shares its
                // resource dictionary.
                var dialog = CreateDialog<ProteoformExpansionDialog>(Window.GetWindow(this), viewModel);
                dialog.Resources = Resources;
                // A null result from ShowDialog counts as cancel.
                if (dialog.ShowDialog() ?? false)
                {
                    // The first expansion of an isoform creates an empty list and publishes counts
                    // for it: zero expanded, and ProteoformCount minus zero excluded.
                    if (isoformViewModel.ProteoformViewModels == null)
                    {
                        isoformViewModel.ProteoformViewModels = new ObservableCollection<ProteoformViewModel>();
                        SetIsoformProteoformCount(isoformViewModel.ProteoformViewModels.Count);
                        SetExcludedIsoformProteoformCount(isoformViewModel.ProteoformCount - isoformViewModel.ProteoformViewModels.Count);
                        isoformViewModel.ExpandedProteoformCount = isoformViewModel.ProteoformViewModels.Count;
                    }

                    var provider = _provider;
                    var expansionViewModel = viewModel;
                    // Built after the dialog closes, so the accepted expansion reflects what the
                    // user changed there.
                    IProteinEntry vProteinEntry2 = expansionViewModel.IsoformViewModel.CreateExpansionProteinEntry();
                    List<IProteinFeature> appliedFeatures = new List<IProteinFeature>();
                    if (viewModel.IsoformViewModel.DisulfideBonds != null)
                    {
                        foreach (RangeModificationViewModel rangeModificationViewModel in viewModel.IsoformViewModel.DisulfideBonds)
                        {
                            // Bond ends are 1-based and inclusive and must fall within the
                            // sequence; each bad bond produces its own message box and is dropped,
                            // and the others are still applied.
                            if (rangeModificationViewModel.StartIndex < 1 || (rangeModificationViewModel.StartIndex > rangeModificationViewModel.EndIndex) || rangeModificationViewModel.EndIndex > viewModel.IsoformViewModel.Sequence.Length)
                            {
                                MessageBox.Show("Range Feature skipped because of problem with indexes");
                            }
                            else
                            {
                                // Converts to 0-based isoform indexes, e.g. a bond 3-8 is stored
                                // as 2,7.
                                appliedFeatures.Add(ProteinFeature.CreateDisulfideBond(rangeModificationViewModel.StartIndex - 1, rangeModificationViewModel.EndIndex - 1,
                                    null, null));
                            }
                        }
                    }


                    List<ProteinIsoform> vProteinEntryIsoforms2 = new List<ProteinIsoform>() { (ProteinIsoform)vProteinEntry2.Isoforms.First() };

                    var maxMassToSearch = _proteoformExpansionParametersViewModel.MaximumMassToSearch;
                    CandidateIsoformSequenceGenerator.Parameters generatorParameters = new CandidateIsoformSequenceGenerator.Parameters(_proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform, _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform,  maxMassToSearch, null, false, 4, true);
                    CandidateProteoformExpander candidateProtoformExpander = new CandidateProteoformExpander(new CandidateIsoformSequenceGenerator(
                        provider, vProteinEntryIsoforms2, generatorParameters), provider,
                        new CandidateProteoformExpander.Parameters(Tolerance.Create(100000), null, null, false, _proteoformExpansionParametersViewModel.MaximumPTMsPerProteoform, 4));
                    candidateProtoformExpander.GetNumProteoformsInDatabase();
                    IEnumerable<ICandidateProteoform> vCandidateProteoformAnnotations2 = candidateProtoformExpander.GetCandidates(null, null, default, null);

                    long numProteoforms = vCandidateProteoformAnnotations2.Count();

                    foreach (ICandidateProteoform candidateProteoform in vCandidateProteoformAnnotations2)
                    {
                        ProteoformViewModel newProteoform;
                        // A set, so a label produced twice for one candidate appears once in the
                        // joined string.
                        HashSet<string> features = new HashSet<string>();
                        if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures != null)
                        {
                            if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(x => x.Type == ProteinFeatureType.Truncation).Count() > 0)
                            {
                                foreach (IProteinFeature feature in candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(x => x.Type == ProteinFeatureType.Truncation))
                                {
                                    // The truncation label is the isoform residue at the feature
                                    // start, its 1-based position relative to the proteoform
                                    // start, and the replacement sequence; e.g. residue K at
                                    // isoform index 5 with proteoform start 2 gives "K4" followed
                                    // by the replacement.
                                    features.Add($"{candidateProteoform.Proteoform.BiologicalProteoform.Isoform.Sequence[feature.StartIndex]}{feature.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex + 1}{feature.ReplacementSequence}");
                                }
                            }

                            if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(x => x.Type == ProteinFeatureType.LocalizedAminoAcidModification).Count() > 0)
                            {
                                foreach (IProteinFeature feature in candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(x => x.Type == ProteinFeatureType.LocalizedAminoAcidModification))
                                {
                                    // A modification starting before the proteoform is clamped to
                                    // the proteoform start; the label then uses 1-based isoform
                                    // indexes, e.g. feature 4-6 with proteoform start 2 gives
                                    // "P:5-7".
                                    int StartIndex = feature.StartIndex >= candidateProteoform.Proteoform.BiologicalProteoform.StartIndex ? feature.StartIndex : candidateProteoform.Proteoform.BiologicalProteoform.StartIndex;
                                    features.Add("P:" + (StartIndex + 1) + "-" + (feature.EndIndex + 1));
                                }
                            }
                            if (candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(x => x.Type == ProteinFeatureType.Extension).Count() > 0)
                            {
                                foreach (IProteinFeature feature in candidateProteoform.Proteoform.BiologicalProteoform.AppliedSequenceFeatures.Where(x => x.Type == ProteinFeatureType.Extension))
                                {
                                    // Extension labels use 1-based isoform indexes without
                                    // shifting to the proteoform start.
                                    features.Add("E:" + (feature.StartIndex + 1) + "-" + (feature.EndIndex + 1));
                                }
                            }
                        }
                        List<IProteinFeature> appliedFeatures2 = new List<IProteinFeature>();
                       
                        if (appliedFeatures.Count > 0 )
                        {
                            // Bond indexes are isoform-based; subtracting the proteoform start
                            // maps them onto this proteoform's sequence. A bond partly outside a
                            // truncated proteoform is not applied to that proteoform.
                            foreach (IProteinFeature feature in appliedFeatures.Where(feature => feature.Type == ProteinFeatureType.DisulfideBond))
                            {
                                // Both ends of the bond must be cysteines in this proteoform
                                if (feature.StartIndex >= candidateProteoform.Proteoform.BiologicalProteoform.StartIndex && feature.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex < candidateProteoform.Proteoform.Sequence.Length &&
                                    candidateProteoform.Proteoform.Sequence[feature.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex] == 'C' && candidateProteoform.Proteoform.Sequence[feature.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex] == 'C')
                                {

                                    // Also need to apply the feature to the newProteoform feature list
                                    appliedFeatures2.Add(ProteinFeature.CreateDisulfideBond(feature.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex, feature.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex, null, null));
                                    // Both the stored bond and its "D:" label are relative to the
                                    // proteoform; e.g. isoform bond 3,8 with proteoform start 2 is
                                    // stored as 1,6 and labelled "D:2-7".
                                    features.Add("D:" + (feature.StartIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex + 1) + "-" + (feature.EndIndex - candidateProteoform.Proteoform.BiologicalProteoform.StartIndex + 1));
                                }
                            }
                        }

                        
                        // The ProForma form is built from the whole candidate, including its
                        // modifications.
                        IProformaChemicalProteoform proformaChemicalProteoform = GenerateProformaChemicalProteoform(candidateProteoform);

                        // Monoisotopic mass of the bare sequence, with no modifications added.
                        double unmodifiedMass = candidateProteoform.Proteoform.Sequence.GetUnmodifiedSequenceMass(_provider).GetMass(MassType.Monoisotopic);

                        // Receives the isoform's mass, the candidate's modifications, only the
                        // bonds that survived mapping, and the comma-joined labels.
                        newProteoform = new ProteoformViewModel(proformaChemicalProteoform, candidateProteoform.Proteoform.Sequence, unmodifiedMass, isoformViewModel.Mass, candidateProteoform.Proteoform.Modifications, appliedFeatures2, _provider, string.Join(",", features));


                        // When an isoform is expanded again, candidates whose unmodifiable base
                        // proteoform is already present are skipped, so the first entry for each
                        // base is kept.
                        if (isoformViewModel.ProteoformViewModels.Where(proteoform => proteoform.LabelsViewModel.UnmodifiableBaseProteoform == newProteoform.LabelsViewModel.UnmodifiableBaseProteoform).Count() == 0)
                        {
                            isoformViewModel.ProteoformViewModels.Add(newProteoform);
                        }

                    }

                    SetIsoformProteoformCount(isoformViewModel.ProteoformViewModels.Count);
                    // Can be negative when the list holds more entries than ProteoformCount; the
                    // next line clamps it, e.g. 50 minus 60 reports 0.
                    BigInteger numExcludedProteoforms = isoformViewModel.ProteoformCount - isoformViewModel.ProteoformViewModels.Count;
                    SetExcludedIsoformProteoformCount(numExcludedProteoforms >= 1 ? numExcludedProteoforms : 0);
                    isoformViewModel.ExpandedProteoformCount = isoformViewModel.ProteoformViewModels.Count;
                    // First() throws when no candidate was ever added, which is reported through
                    // the catch block.
                    SelectedProteoformViewModel = isoformViewModel.ProteoformViewModels.First();
                    // Switches to proteoform mode; the layout properties are strings such as
                    // "Hidden", "Visible" and the row span "2".
                    toggleMode.IsChecked = false;
                    IsoformGridRowSpan = "2";
                    ShowIsoform = "Hidden";
                    ShowIsoformRadio = "Hidden";
                    ShowProteoform = "Visible";
                    ShowProteoformRadio = "Visible";
                }
            }
            catch (Exception ce)
            {
                // Message and stack trace appear in two separate boxes; nothing is rethrown, and
                // proteoforms already added before the failure stay in the list.
                MessageBox.Show(ce.Message);
                MessageBox.Show(ce.StackTrace);
            }
        }
    }
}
