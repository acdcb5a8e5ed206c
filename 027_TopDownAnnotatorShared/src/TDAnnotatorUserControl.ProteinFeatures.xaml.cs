/*
 * Registers the dependency properties for the information provider, the modification mapper, the
 * isoform and proteoform visibility and layout strings, and the isoform and proteoform view
 * models. It also rebuilds an isoform's protein features. SetCurrentProteinFeatures combines four
 * sources: modifications switched on per residue letter, the selections made on each amino acid
 * view model, the features the isoform already holds, and its endogenous cleavages and disulfide
 * bonds. It writes the combined list back to CurrentProteinFeatures. Two switch mappers convert
 * between type names, ProteinFeatureType and UniprotFeatureType, and the remaining handlers report
 * unhandled exceptions, total proteoform counts, filter numeric typing and delete selected custom
 * modifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDownProteomics.Biochemistry;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Digestion;
using TopDown.FragmentMap;
using TopDown.IO.UniProt;
using TopDown.Search;
using TopDown.Tools;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows;
using System.Windows.Input;
// ReSharper disable InconsistentNaming
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable ClassWithVirtualMembersNeverInherited.Global
// ReSharper disable MemberCanBeProtected.Global

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl : UserControl
    {
        #region Public Static Fields
        /// <summary>
        /// The registered name is a string literal, so it must match the CLR wrapper property's
        /// name for bindings to reach it; the default is null and each change goes through
        /// InformationProviderChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty InformationProviderProperty = System.Windows.DependencyProperty.Register("InformationProvider", typeof(ICoreInformationProvider), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, InformationProviderChanged));
        public static readonly System.Windows.DependencyProperty UniprotModificationMapperProperty = System.Windows.DependencyProperty.Register("UniprotModificationMapper", typeof(IUniprotModificationMapper), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, UniprotModificationMapperChanged));

        /// <summary>
        /// These properties are typed as strings with a null default; nameof keeps the registered
        /// name in step with the wrapper property if that property is renamed.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowIsoformProperty = System.Windows.DependencyProperty.Register(nameof(ShowIsoform), typeof(string), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, ShowIsoformChanged));
        public static readonly System.Windows.DependencyProperty IsoformGridRowSpanProperty = System.Windows.DependencyProperty.Register(nameof(IsoformGridRowSpan), typeof(string), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, IsoformGridRowSpanChanged));
        public static readonly System.Windows.DependencyProperty ShowIsoformRadioProperty = System.Windows.DependencyProperty.Register(nameof(ShowIsoformRadio), typeof(string), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, ShowIsoformRadioChanged));
        public static readonly System.Windows.DependencyProperty ShowProteoformProperty = System.Windows.DependencyProperty.Register(nameof(ShowProteoform), typeof(string), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, ShowProteoformChanged));
        public static readonly System.Windows.DependencyProperty ShowProteoformRadioProperty = System.Windows.DependencyProperty.Register(nameof(ShowProteoformRadio), typeof(string), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, ShowProteoformRadioChanged));
        public static readonly System.Windows.DependencyProperty SelectedIsoformViewModelProperty = System.Windows.DependencyProperty.Register(nameof(SelectedIsoformViewModel), typeof(IsoformViewModel), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, SelectedIsoformViewModelChanged));
        public static readonly System.Windows.DependencyProperty IsoformViewModelsProperty = System.Windows.DependencyProperty.Register(nameof(IsoformViewModels), typeof(ObservableCollection<IsoformViewModel>), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, IsoformViewModelsChanged));
        public static readonly System.Windows.DependencyProperty SelectedProteoformViewModelProperty = System.Windows.DependencyProperty.Register(nameof(SelectedProteoformViewModel), typeof(ProteoformViewModel), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, SelectedProteoformViewModelChanged));
        /// <summary>
        /// Like the first two registrations, this one uses a literal name instead of nameof, so a
        /// rename of the wrapper property has to be repeated here by hand.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ProteoformViewModelsProperty = System.Windows.DependencyProperty.Register("ProteoformViewModels", typeof(ObservableCollection<IsoformViewModel>), typeof(TDAnnotatorUserControl), new System.Windows.FrameworkPropertyMetadata(null, ProteoformViewModelsChanged));
        #endregion
        #region Private Methods
        /// <summary>
        /// Both dictionaries are keyed by a residue letter's offset from 'A'. The first holds
        /// modifications to apply at every occurrence of that letter, and the second holds
        /// modifications whose existing features must be dropped. The method replaces
        /// isoformViewModel.CurrentProteinFeatures with the merged list; sequence positions j are
        /// zero-based.
        /// </summary>
        private void SetCurrentProteinFeatures(IsoformViewModel isoformViewModel, Dictionary<int, List<PointModificationRoleViewModel>> _all_on_mods_per_amino_acid, Dictionary<int, List<PointModificationRoleViewModel>> _all_off_mods_per_amino_acid)
        {
            var listOfFeatures = new List<IProteinFeature>();
            // Despite their names these are sets of "position_setId_modificationId" keys; residue
            // 5 with set "S" and id "7" gives "5_S_7". Later they decide which already existing
            // modified-residue features are kept.
            var AppliedModificationDictionary = new HashSet<string>();
            var RemovedModificationDictionary = new HashSet<string>();
            for (var j = 0; j < isoformViewModel.Sequence.Length; j++)
            {
                // The offset maps 'A' to 0 and 'M' to 12; a character whose offset is not a key in
                // either dictionary gets no modifications from this loop.
                var index = isoformViewModel.Sequence[j] - 'A';
                if (_all_on_mods_per_amino_acid.ContainsKey(index))
                {
                    foreach (var item in _all_on_mods_per_amino_acid[index])
                    {
                        // Any set id that does not contain "Custom" becomes a PTM feature that
                        // points to the modification itself. Custom entries have no such reference
                        // and are turned into formula or mass features instead.
                        if (!item.Modification.ModificationSetId.Contains("Custom"))
                        {
                            listOfFeatures.Add(ProteinFeature.CreatePtm(j, item.Modification));
                            // The key recorded here stops the merge further down from adding a
                            // second copy of the same modification at this position from the
                            // existing features.
                            AppliedModificationDictionary.Add(j + "_" + item.Modification.ModificationSetId + "_" + item.Modification.ModificationId);
                        }
                        else
                        {
                            // Only the exact set id "CustomFormula" takes the formula route, which
                            // needs InformationProvider. Every other custom set id is treated as a
                            // mass, and either cast throws InvalidCastException if the object is
                            // not a Modification.
                            if (item.Modification.ModificationSetId == "CustomFormula")
                            {
                                listOfFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(j, j, ((Modification)item.Modification).Formula, InformationProvider, name:item.Modification.Name ));
                                AppliedModificationDictionary.Add(j + "_" + item.Modification.ModificationSetId + "_" + item.Modification.ModificationId);
                            }
                            else
                            {
                                // Invariant culture writes the mass with a point as decimal
                                // separator whatever the user's locale, so 42.0106 never turns
                                // into "42,0106".
                                listOfFeatures.Add(ProteinFeature.CreateCustomModificationMass(j, j, ((Modification)item.Modification).MonoisotopicMass.ToString(System.Globalization.CultureInfo.InvariantCulture), name: item.Modification.Name));
                                AppliedModificationDictionary.Add(j + "_" + item.Modification.ModificationSetId + "_" + item.Modification.ModificationId);
                            }
                        }
                    }
                }

                if (_all_off_mods_per_amino_acid.ContainsKey(index))
                {
                    foreach (var item in _all_off_mods_per_amino_acid[index])
                    {
                        // Off keys carry no feature of their own; they only suppress a matching
                        // ModifiedResidue feature taken from CurrentProteinFeatures.
                        RemovedModificationDictionary.Add(j + "_" + item.Modification.ModificationSetId + "_" + item.Modification.ModificationId);
                    }
                }
            }

            // When per-residue view models exist, CurrentProteinFeatures is first replaced by
            // features rebuilt from the user's current selections. Without them, the features
            // already stored are merged unchanged.
            if (isoformViewModel.AminoAcidViewModels != null)
            {
                var newlistOfFeatures = new List<IProteinFeature>();
                foreach (var aminoAcidViewModel in isoformViewModel.AminoAcidViewModels)
                {
                    if (aminoAcidViewModel != null && aminoAcidViewModel.ModificationLists != null)
                    {
                        if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                        {
                            foreach (var modification in aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                            {
                                // Only point modifications marked IsSelected become features, each
                                // with count 1, and the always-present flag is passed through.
                                newlistOfFeatures.Add(ProteinFeature.CreatePtm(aminoAcidViewModel.Index, modification.Modification.ModificationSetId, modification.Modification.ModificationId, 1, null, isAlwaysPresent: modification.IsAlwaysPresent));
                            }
                        }

                        if (aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms != null)
                        {
                            foreach (var snp in aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms)
                            {
                                newlistOfFeatures.Add(ProteinFeature.CreateSnp(aminoAcidViewModel.Index, snp.NewAminoAcid));
                            }
                        }

                        if (aminoAcidViewModel.CustomModificationCollection != null)
                        {
                            foreach (var customMod in aminoAcidViewModel.CustomModificationCollection)
                            {
                                // A non-null MonoMass selects a mass feature; otherwise the entry
                                // is taken to carry a formula, which again needs
                                // InformationProvider.
                                if (customMod.MonoMass != null)
                                {
                                    newlistOfFeatures.Add(ProteinFeature.CreateCustomModificationMass(aminoAcidViewModel.Index, aminoAcidViewModel.Index, Convert.ToString(customMod.MonoMass, System.Globalization.CultureInfo.InvariantCulture), null, customMod.IsAlwaysPresent, customMod.ModName));
                                }
                                else //custom modification formula
                                {
                                    newlistOfFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(aminoAcidViewModel.Index, aminoAcidViewModel.Index, customMod.Formula, InformationProvider, null, customMod.IsAlwaysPresent, customMod.ModName));
                                }
                            }
                        }
                    }
                }
                isoformViewModel.CurrentProteinFeatures = newlistOfFeatures;
            }
            // Modified-residue features survive only if their key, built from EndIndex, is in
            // neither set, so a letter-wide on or off switch wins over the same modification held
            // per residue. Monomer substitutions and SNPs are kept as they are. Every other type
            // is dropped here and rebuilt from EndogenousCleavages and DisulfideBonds below, so
            // repeated calls do not pile up copies.
            if (isoformViewModel.CurrentProteinFeatures != null)
            {
                foreach (var feature in isoformViewModel.CurrentProteinFeatures)
                {
                    if (feature.Type == ProteinFeatureType.ModifiedResidue)
                    {
                        var appliedModification = AppliedModificationDictionary.Contains(feature.EndIndex+"_"+feature.ModificationSetId+"_"+feature.ModificationId);
                        var removedModification = RemovedModificationDictionary.Contains(feature.EndIndex + "_" + feature.ModificationSetId + "_" + feature.ModificationId);
                        if (!appliedModification && !removedModification)
                        {
                            listOfFeatures.Add(feature);
                        }
                    }
                    else if (feature.Type == ProteinFeatureType.MonomerSubstitution)
                    {
                        listOfFeatures.Add(feature);
                    }
                    else if (feature.Type == ProteinFeatureType.SingleNucleotidePolymorphism)
                    {
                        listOfFeatures.Add(feature);
                    }
                }
            }
            if (isoformViewModel.EndogenousCleavages != null)
            {
                foreach (var endogenousCleavage in isoformViewModel.EndogenousCleavages)
                {
                    // Cleavage indices are one-based and are shifted to zero-based, so a range
                    // 1..20 becomes 0..19. The feature type comes from the SwissProt name through
                    // GetProteinFeatureType.
                    listOfFeatures.Add(ProteinFeature.CreateRangeProteinFeature(endogenousCleavage.StartIndex - 1, endogenousCleavage.EndIndex - 1, GetProteinFeatureType(endogenousCleavage.SwissProt)));
                }
            }
            if (isoformViewModel.DisulfideBonds != null)
            {
                foreach (var disulfideBond in isoformViewModel.DisulfideBonds)
                {
                    // Disulfide bond ends are shifted from one-based to zero-based the same way as
                    // the cleavage ranges.
                    listOfFeatures.Add(ProteinFeature.CreateDisulfideBond(disulfideBond.StartIndex - 1, disulfideBond.EndIndex - 1));
                }
            }
            // The merged list replaces whatever CurrentProteinFeatures held, including the
            // intermediate list assigned above.
            isoformViewModel.CurrentProteinFeatures = listOfFeatures;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and "Disulfide Bond" is the only name written with
        /// a space. Null or any unknown name falls through to ModifiedResidue.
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
                    return ProteinFeatureType.Propeptide;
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
        /// This mapping loses detail: InsertionOrDeletion comes out as EndogenousCleavage and
        /// SequenceVariation as MonomerSubstitution, so mapping back through GetProteinFeatureType
        /// does not restore them. Unlisted types become ModifiedResidue.
        /// </summary>
        private UniprotFeatureType GetUniProtFeatureType(ProteinFeatureType type)
        {
            switch (type)
            {
                case ProteinFeatureType.DisulfideBond:
                    return UniprotFeatureType.DisulfideBond;
                case ProteinFeatureType.Peptide:
                    return UniprotFeatureType.Peptide;
                case ProteinFeatureType.Chain:
                    return UniprotFeatureType.Chain;
                case ProteinFeatureType.Propeptide:
                    return UniprotFeatureType.Propeptide;
                case ProteinFeatureType.Signal:
                    return UniprotFeatureType.Signal;
                case ProteinFeatureType.Transit:
                    return UniprotFeatureType.Transit;
                case ProteinFeatureType.EndogenousCleavage:
                    return UniprotFeatureType.EndogenousCleavage;
                case ProteinFeatureType.InsertionOrDeletion:
                    return UniprotFeatureType.EndogenousCleavage;
                case ProteinFeatureType.MonomerSubstitution:
                    return UniprotFeatureType.MonomerSubstitution;
                case ProteinFeatureType.SequenceVariation:
                    return UniprotFeatureType.MonomerSubstitution;
                case ProteinFeatureType.ModifiedResidue:
                    return UniprotFeatureType.ModifiedResidue;
                default:
                    return UniprotFeatureType.ModifiedResidue;
            }
        }
        /// <summary>
        /// AppDomain-level handler. It casts ExceptionObject to Exception, shows the source and the
        /// stack-trace check in message boxes, and writes the message and the terminating flag only
        /// to the console.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var e = (Exception)args.ExceptionObject;
            MessageBox.Show("Expection Source: "+e.Source);
            Console.WriteLine("Expection Message:  " + e.Message);
            // ToLower makes the "topdown" search case-insensitive, so any casing of the namespace
            // in the stack trace reports true.
            MessageBox.Show($"Expection stacktrace contains TopDown:  {e.StackTrace.ToLower().Contains( "topdown")}");
            Console.WriteLine("Runtime terminating: {0}", args.IsTerminating);
        }
        /// <summary>
        /// Dispatcher-level handler. It shows three message boxes and leaves args.Handled unset, so
        /// WPF continues its default handling of the exception afterwards.
        /// </summary>
        private void CurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            MessageBox.Show("Expection Source: "+args.Exception.Source);
            MessageBox.Show("Expection Message: " + args.Exception.Message);
            MessageBox.Show($"Expection stacktrace contains TopDown: {args.Exception.StackTrace.ToLower().Contains( "topdown")}");
        }
        /// <summary>
        /// Args.Exception is the AggregateException wrapping the task's faults, so the source,
        /// message and stack trace shown are the wrapper's. SetObserved is not called.
        /// </summary>
        private void TaskSchedulerUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
            MessageBox.Show("Expection Source: " + args.Exception.Source);
            MessageBox.Show("Expection Message: " + args.Exception.Message);
            MessageBox.Show($"Expection stacktrace contains TopDown: {args.Exception.StackTrace.ToLower().Contains("topdown")}");
        }
        /// <summary>
        /// Static handler that receives its control as an argument. On a ProteoformCount change it
        /// totals over the static _currentIsoformViewModels, which covers every current isoform and
        /// not just the sender. Isoforms with counts 3 and 5, where one has 2 expanded proteoform
        /// view models, give totals 8 and 2; BigInteger keeps the sums from overflowing.
        /// </summary>
        private static void IsoformViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e, TDAnnotatorUserControl control)
        {
            if (e.PropertyName == "ProteoformCount")
            {
                BigInteger globalProteoformCount = 0;
                BigInteger globalExpandedProteoformCount = 0;
                foreach (var item in _currentIsoformViewModels)
                {
                    globalProteoformCount = globalProteoformCount + item.ProteoformCount;
                    // An isoform whose proteoforms were never expanded adds nothing to the
                    // expanded total but still adds to the theoretical count.
                    if (item.ProteoformViewModels != null)
                    {
                        globalExpandedProteoformCount = globalExpandedProteoformCount + item.ProteoformViewModels.Count;
                    }
                }

                control.SetGlobalProteoformCount(globalProteoformCount);
                control.SetGlobalExpandedProteoformCount(globalExpandedProteoformCount);
            }
        }

        private void SaveAndClose_OnClick(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close is called, so code that runs while the window closes
            // already sees it as true.
            saveBeforeClosing = true;
            Window.GetWindow(this).Close();
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Text containing any non-digit character is rejected: "12" passes, while "1.5" or
            // "-3" is blocked. Setting Handled to true stops the typed text from reaching the box.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// On Delete, the unselected custom modifications are collected and the selected ones are
        /// removed from SelectedCustomModificationCollection. Collecting survivors in a new list
        /// avoids changing CustomModificationCollection while it is being enumerated.
        /// </summary>
        private void SelectedIsoformViewModel_CustomModification_ListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var modifiedList = new List<CustomModificationViewModel>();

                foreach (var item in SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection)
                {
                    if (!item.IsSelected)
                        modifiedList.Add(item);
                    else
                        SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Remove(item);
                }

                // Both the model's CustomModifications list and the view's
                // CustomModificationCollection are rewritten with the same survivors, which keeps
                // the two in step.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Clear();
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.AddRange(modifiedList);
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Clear();
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.AddRange(modifiedList);
                // The survivors are the unselected items, so this count normally ends at 0; with 3
                // modifications and 1 selected, 2 remain and the count is 0.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
            }
        }
        /// <summary>
        /// Same deletion as the isoform handler, applied to the selected proteoform's selected
        /// amino acid.
        /// </summary>
        private void SelectedProteoformViewModel_CustomModification_ListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var modifiedList = new List<CustomModificationViewModel>();

                foreach (var item in SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection)
                {
                    if (!item.IsSelected)
                        modifiedList.Add(item);
                    else
                        SelectedProteoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Remove(item);
                }

                // Rewriting the model list and the displayed collection together keeps them
                // matching for this proteoform's residue.
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Clear();
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.AddRange(modifiedList);
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Clear();
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.AddRange(modifiedList);
                // Recounting from the survivors resets the selected count, normally to 0, after
                // the selected items were removed.
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
            }
        }
        #endregion
    }
}
