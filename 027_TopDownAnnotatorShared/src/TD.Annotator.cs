/*
 * Makes independent working copies of an isoform view model and runs proteoform expansion for an
 * isoform from the user control. The copy method recomputes the monoisotopic mass from the
 * residues that the shared _provider returns. It rebuilds each amino acid's modification, SNP and
 * custom modification lists as new objects, then sets display info and copies the cleavage and
 * disulfide ranges. The expansion helper asks the user whether to add to or replace existing
 * proteoforms and hands off to the expansion methods. It then refreshes the expanded count and
 * four parameter labels from _proteoformExpansionParametersViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Syncfusion.SfSkinManager;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Biochemistry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using System.Windows.Controls;
using System.Windows.Markup;
using TopDownProteomics.Objects;

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        #region Private Methods

        /// <summary>
        /// Deep copy method that copies this IsoformViewModel instance into a new one
        /// </summary>
        /// <param name="isoformViewModel">An IsoformViewModel</param>
        /// <returns>IsoformViewModel</returns>
        private IsoformViewModel CopyIsoformViewModel(IsoformViewModel isoformViewModel)
        {
            // The mass comes from the sequence characters, not from the source's Mass. Each symbol
            // is resolved to a residue through _provider, the residues are combined into a
            // proteoform mass, and its monoisotopic value is taken.
            double mass = TopDown.Tools.ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(isoformViewModel.Sequence.Select(a => _provider.GetResidue(a)).ToArray(), _provider).GetMass(MassType.Monoisotopic);

            // The source's ProteinAnnotatorProteinIsoform is passed to Create as it is rather than
            // rebuilt.
            IsoformViewModel WorkingIsoformViewModel = IsoformViewModel.Create(isoformViewModel.ProteinAnnotatorProteinIsoform, mass, 100000);//this was built for SNP's so values for maxProteinMass and maxProteoformMass are irrelevant

            // For example, an accession "ABC1" becomes "ABC1_copy", and copying that copy again
            // gives "ABC1_copy_copy".
            WorkingIsoformViewModel.Accession = isoformViewModel.Accession + "_copy";
            WorkingIsoformViewModel.Description = isoformViewModel.Description + "_copy";

            //Note: all other properties are calculated, but the Copy isn't done via constructor so we can't count on the other properties being calculated we have to do copy all the properties....

            WorkingIsoformViewModel.CurrentAminoAcidViewModels = new AminoAcidViewModel[isoformViewModel.Sequence.Length];
            // Each amino acid is rebuilt as a fresh AminoAcidViewModel with new collections, so
            // edits to the copy's modifications, SNPs or custom modifications do not touch the
            // source's collections. Only Symbol and Index are carried over directly.
            for (int i = 0; i < isoformViewModel.CurrentAminoAcidViewModels.Length; i++) // this loop handles copying the amino acids
            {
                AminoAcidViewModel currentAminoAcid = new AminoAcidViewModel();
                currentAminoAcid.Symbol = isoformViewModel.CurrentAminoAcidViewModels[i].Symbol;
                currentAminoAcid.Index = isoformViewModel.CurrentAminoAcidViewModels[i].Index;
                currentAminoAcid.DisableSNP(currentAminoAcid.Symbol);

                //mods
                currentAminoAcid.SelectedSNPsCollection = new ObservableCollection<SingleNucleotidePolymorphism>();
                currentAminoAcid.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>();
                currentAminoAcid.ModificationLists = new IndexModifications();
                currentAminoAcid.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>();
                currentAminoAcid.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>();
                currentAminoAcid.ModificationLists.CustomModifications = new List<CustomModificationViewModel>();
                foreach (var mod in isoformViewModel.CurrentAminoAcidViewModels[i].ModificationLists.PointModificationRoleViewModels)
                {
                    // The modification is looked up again through _provider from the source's
                    // Modification instead of reusing the source role object. The selection,
                    // always-present and enabled flags are copied as they stand.
                    var thisMod = _provider.GetModification(mod.Modification);
                    var newIndexModifications = new PointModificationRoleViewModel()
                    {
                        Modification = thisMod,
                        GlobalIsSelectedState = mod.GlobalIsSelectedState,
                        IsSelected = mod.IsSelected,
                        IsAlwaysPresent = mod.IsAlwaysPresent,
                        IsAlwaysPresentIsEnabled = mod.IsAlwaysPresentIsEnabled,
                        IsEnabled = mod.IsEnabled,
                        IsSelectedAndEnabled = mod.IsSelectedAndEnabled,
                    };

                    currentAminoAcid.ModificationLists.PointModificationRoleViewModels.Add(newIndexModifications);
                    currentAminoAcid.SelectedModificationsCollection.Add(newIndexModifications);
                }
                // This counts the copied point-modification roles whose IsSelected is true; three
                // roles with two selected gives 2. SelectedModificationsCollection itself received
                // every role above, selected or not.
                currentAminoAcid.SelectedModificationsCollectionCount = currentAminoAcid.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected == true).Count();

                // Only the source's SelectedSNPsCollection is read. When it is null no SNPs are
                // copied, and the copy's SNP lists stay empty rather than null.
                if (isoformViewModel.CurrentAminoAcidViewModels[i].SelectedSNPsCollection != null)
                {
                    foreach (var snp in isoformViewModel.CurrentAminoAcidViewModels[i].SelectedSNPsCollection)
                    {
                        var newSnp = new SingleNucleotidePolymorphism()
                        {
                            Index = snp.Index,
                            OriginalAminoAcid = snp.OriginalAminoAcid,
                            NewAminoAcid = snp.NewAminoAcid
                        };
                        currentAminoAcid.ModificationLists.SingleNucleotidePolymorphisms.Add(newSnp);
                        currentAminoAcid.SelectedSNPsCollection.Add(newSnp);
                    }
                }

                // Custom modifications are read from the source's CustomModificationCollection.
                // When that is null, the copy's custom collections stay as the new
                // AminoAcidViewModel created them.
                if (isoformViewModel.CurrentAminoAcidViewModels[i].CustomModificationCollection != null)
                {
                    foreach (var customModification in isoformViewModel.CurrentAminoAcidViewModels[i].CustomModificationCollection)
                    {
                        CustomModificationViewModel thisMod = new CustomModificationViewModel();
                        thisMod.AveMass = customModification.AveMass;
                        thisMod.MonoMass = customModification.MonoMass;
                        thisMod.Formula = customModification.Formula;
                        thisMod.ModName = customModification.ModName;
                        thisMod.ModDescription = customModification.ModDescription;
                        thisMod.IsAlwaysPresent = customModification.IsAlwaysPresent;
                        thisMod.IsEnabled = customModification.IsEnabled;
                        thisMod.IsSelected = customModification.IsSelected;
                        thisMod.IsAlwaysPresentIsEnabled = customModification.IsAlwaysPresentIsEnabled;
                        // Every copied custom modification gets the unlocked image, whatever image
                        // the source showed.
                        thisMod.IsLockedImage = "Images/Unlock_16x.png";

                        currentAminoAcid.ModificationLists.CustomModifications.Add(thisMod);
                        // The copy's collections are created on the first custom modification, so
                        // an amino acid without any keeps its defaults.
                        if (currentAminoAcid.CustomModificationCollection == null)
                        {
                            currentAminoAcid.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                        }
                        if (currentAminoAcid.SelectedCustomModificationCollection == null)
                        {
                            currentAminoAcid.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                        }
                        currentAminoAcid.CustomModificationCollection.Add(thisMod);
                        // This is recounted after each addition, so when the loop ends it holds
                        // the number of copied custom modifications with IsSelected true. For
                        // example, copying selected, unselected, selected ends at 2. Every copied
                        // item is still added to SelectedCustomModificationCollection.
                        currentAminoAcid.SelectedCustomModificationCollectionCount = currentAminoAcid.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                        currentAminoAcid.SelectedCustomModificationCollection.Add(thisMod);
                    }
                }
                WorkingIsoformViewModel.CurrentAminoAcidViewModels[i] = currentAminoAcid;
            }

            //End Amino Acid deep copy

            WorkingIsoformViewModel.RangeModificationViewModels = new List<RangeModificationViewModel>();

            // The range collections start empty and are filled only after
            // SetIsoformViewModelSequenceDisplayInfo, so that call sees no cleavages or disulfide
            // bonds on the copy. RangeModificationViewModels is never filled from the source.
            WorkingIsoformViewModel.EndogenousCleavages = new ObservableCollection<RangeModificationViewModel>();
            WorkingIsoformViewModel.DisulfideBonds = new ObservableCollection<RangeModificationViewModel>();

            // The last argument compares the source's Mass, not the newly computed mass, with
            // CurrentMaxIsoformMass. A source Mass of 60,000 against a maximum of 50,000 passes
            // false.
            WorkingIsoformViewModel.SetIsoformViewModelSequenceDisplayInfo(WorkingIsoformViewModel.ProteinAnnotatorProteinIsoform, _provider, _activeFeatureSetModsPerAminoAcid, isoformViewModel.Mass <= CurrentMaxIsoformMass);


            // Each cleavage becomes a new RangeModificationViewModel carrying its feature type
            // fields and its start and end indices. A null source collection leaves the copy's
            // collection empty.
            if (isoformViewModel.EndogenousCleavages != null)
            {
                foreach (var cleavage in isoformViewModel.EndogenousCleavages)
                {
                    WorkingIsoformViewModel.EndogenousCleavages.Add(new RangeModificationViewModel()
                    {
                        SwissProt = cleavage.SwissProt,
                        ProteinFeatureType = cleavage.ProteinFeatureType,
                        UniprotFeatureType = cleavage.UniprotFeatureType,
                        ProteinFeatureTypeDescription = cleavage.ProteinFeatureTypeDescription,
                        UniprotFeatureTypeDescription = cleavage.UniprotFeatureTypeDescription,
                        StartIndex = cleavage.StartIndex,
                        EndIndex = cleavage.EndIndex
                    });
                }
            }

            // Disulfide bonds are copied field for field in the same way as cleavages, with null
            // handled the same.
            if (isoformViewModel.DisulfideBonds != null)
            {
                foreach (var bond in isoformViewModel.DisulfideBonds)
                {
                    WorkingIsoformViewModel.DisulfideBonds.Add(new RangeModificationViewModel()
                    {
                        SwissProt = bond.SwissProt,
                        ProteinFeatureType = bond.ProteinFeatureType,
                        UniprotFeatureType = bond.UniprotFeatureType,
                        ProteinFeatureTypeDescription = bond.ProteinFeatureTypeDescription,
                        UniprotFeatureTypeDescription = bond.UniprotFeatureTypeDescription,
                        StartIndex = bond.StartIndex,
                        EndIndex = bond.EndIndex
                    });
                }
            }

            return WorkingIsoformViewModel;
        }

        private void ExpandIsoformCommandAux(IsoformViewModel isoformViewModel)
        {
            // When proteoforms already exist, the user chooses how to combine them with the new
            // expansion. When there are none, expansion runs directly with no dialog.
            if (isoformViewModel.ProteoformViewModels.Count() > 0)
            {
                ProteoformExpansionConfirm dialog = CreateDialog<ProteoformExpansionConfirm>(Window.GetWindow(this), null);
                if (dialog.ShowDialog() == true)
                {
                    // "Add" keeps the existing proteoforms and runs the combined expansion. If the
                    // dialog is cancelled or returns any other Status, the proteoforms are left
                    // untouched, but the count and labels below are still refreshed.
                    if (dialog.Status == "Add")
                    {
                        ExpandCombinedIsoform(isoformViewModel);
                    }
                    else if (dialog.Status == "Replace")
                    {
                        // Clearing first means the list afterwards holds only the fresh expansion
                        // from ExpandIsoform.
                        isoformViewModel.ProteoformViewModels.Clear();
                        ExpandIsoform(isoformViewModel);
                    }
                }
            }
            else
            {
                ExpandIsoform(isoformViewModel);
            }

            //Update Expanded Proteoform Count
            isoformViewModel.ExpandedProteoformCount = new BigInteger(isoformViewModel.ProteoformViewModels.Count);
            // Each label shows its parameter with a leading space in "n0" format, which means no
            // decimals and group separators. For example, 250000 becomes " 250,000" in an English
            // culture. Alignment, colour and font size are set again on every call.
            proteoformExpansionParametersViewModelMaximumMassToSearch.Text = " " + _proteoformExpansionParametersViewModel.MaximumMassToSearch.ToString("n0");
            proteoformExpansionParametersViewModelMaximumMassToSearch.VerticalAlignment = VerticalAlignment.Bottom;
            proteoformExpansionParametersViewModelMaximumMassToSearch.Foreground = Brushes.DarkSlateGray;
            proteoformExpansionParametersViewModelMaximumMassToSearch.FontSize = 12;
            proteoformExpansionParametersViewModelMaximumMassToSearch.HorizontalAlignment = HorizontalAlignment.Left;
            // The PTMs-per-isoform label follows the same format and styling as the mass label.
            proteoformExpansionParametersViewModelMaximumPTMsPerIsoform.Text = " " + _proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform.ToString("n0");
            proteoformExpansionParametersViewModelMaximumPTMsPerIsoform.VerticalAlignment = VerticalAlignment.Bottom;
            proteoformExpansionParametersViewModelMaximumPTMsPerIsoform.Foreground = Brushes.DarkSlateGray;
            proteoformExpansionParametersViewModelMaximumPTMsPerIsoform.FontSize = 12;
            proteoformExpansionParametersViewModelMaximumPTMsPerIsoform.HorizontalAlignment = HorizontalAlignment.Left;
            // The SNPs-per-isoform label is refreshed the same way, from the current parameters
            // view model.
            proteoformExpansionParametersViewModelMaximumSNPsPerIsoform.Text = " " + _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform.ToString("n0");
            proteoformExpansionParametersViewModelMaximumSNPsPerIsoform.VerticalAlignment = VerticalAlignment.Bottom;
            proteoformExpansionParametersViewModelMaximumSNPsPerIsoform.Foreground = Brushes.DarkSlateGray;
            proteoformExpansionParametersViewModelMaximumSNPsPerIsoform.FontSize = 12;
            proteoformExpansionParametersViewModelMaximumSNPsPerIsoform.HorizontalAlignment = HorizontalAlignment.Left;
            // The PTMs-per-proteoform label is the last of the four labels refreshed after each
            // expansion request.
            proteoformExpansionParametersViewModelMaximumPTMsPerProteoform.Text = " " + _proteoformExpansionParametersViewModel.MaximumPTMsPerProteoform.ToString("n0");
            proteoformExpansionParametersViewModelMaximumPTMsPerProteoform.VerticalAlignment = VerticalAlignment.Bottom;
            proteoformExpansionParametersViewModelMaximumPTMsPerProteoform.Foreground = Brushes.DarkSlateGray;
            proteoformExpansionParametersViewModelMaximumPTMsPerProteoform.FontSize = 12;
            proteoformExpansionParametersViewModelMaximumPTMsPerProteoform.HorizontalAlignment = HorizontalAlignment.Left;
        }

        #endregion Private Methods
    }
}
