/*
 * Handles adding user-defined modifications, showing proteoform counts and reacting to dependency
 * property changes for the annotator control. Two click handlers check the pending
 * custom-modification inputs on the selected terminus or residue, build a new custom modification,
 * add it to that target's lists, and then clear the inputs. The property-changed callbacks are
 * static and write into static fields such as the information provider and mapper. Those values
 * and the loaded amino-acid modification dictionary are therefore shared by every instance of the
 * control. Selecting an isoform builds its sequence display on first use, restores residue
 * selection and brushes, picks its first proteoform, and recomputes per-isoform and global counts
 * through the count setters.
 */
using Syncfusion.SfSkinManager;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TopDownProteomics.Chemistry;
using TopDown.Search;
using TopDown.IO;
using TopDown.Annotator.Shared.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Collections.ObjectModel;

#pragma warning disable CS0618
#pragma warning disable CA1416

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interaction logic for TDAnnotatorUserControl.xaml
    /// </summary>
    public partial class TDAnnotatorUserControl : UserControl
    {
        /// <summary>
        /// Checks the pending custom modification entered for the selected terminus and, when every
        /// check passes, adds it as an unlocked, selected custom modification. Each failed check
        /// shows its own message box, so one click can show several messages. Once any check fails,
        /// valid stays false.
        /// </summary>
        public void AddProteoformTerminalCustomFormulaPtm_OnClick(object sender, RoutedEventArgs e)
        {
            bool valid = true;
            // The locked-modification checks run only when the terminus has modification lists. A
            // single locked (IsAlwaysPresent) point or custom modification blocks adding another
            // one.
            if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists != null)
            {
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                        valid = false;
                    }
                }
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.CustomModifications != null)
                {
                    if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Mass Modification.");
                        valid = false;
                    }
                }
            }

            // At least one of formula or monoisotopic mass must be entered; with neither, the add
            // is refused.
            if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula == null)
            {
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass == null)
                {
                    valid = false;
                    MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                }
            }
            // When only a formula is given, it is parsed here with the shared provider purely as a
            // check. The computed mass is discarded, and any exception from parsing or mass lookup
            // marks the input invalid. A formula is not checked when a mass is also present,
            // because the mass is used instead.
            if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula != null)
            {
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass == null)
                {
                    try
                    {
                        ChemicalFormula.ParseString(SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula, _provider!).GetMass(MassType.Monoisotopic);
                    }
                    catch (Exception)
                    {
                        valid = false;
                        MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                    }

                }

            }
            if (valid)
            {
                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                // Copies whichever of mass and formula were entered; both may be set at once.
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass != null)
                {
                    customModificationViewModel.MonoMass = SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass;
                }
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula != null)
                {
                    customModificationViewModel.Formula = SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula;
                }
                // A formula-only entry is labelled with the formula followed by its monoisotopic
                // mass rounded to three decimals using Math.Round's default to-even midpoint rule.
                // For example, a mass of 42.010565 gives the suffix (42.011). A mass-only entry is
                // labelled with the mass as typed.
                if (customModificationViewModel.MonoMass == null && customModificationViewModel.Formula != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customModificationViewModel.Formula, _provider!).GetMass(MassType.Monoisotopic), 3)})";
                }
                else if (customModificationViewModel.Formula == null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass}";
                }
                // When both values are entered, the label uses only the mass and the user is told
                // that the mass takes priority.
                if (customModificationViewModel.Formula != null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass}";
                    MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }

                // New entries start unlocked and selected, with the lock toggle enabled and the
                // unlocked icon shown.
                customModificationViewModel.IsAlwaysPresent = false;
                customModificationViewModel.IsEnabled = true;
                customModificationViewModel.IsSelected = true;
                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";
                // The computed label is kept as the description before ModName is replaced by the
                // user-supplied name, which is null if none was entered.
                customModificationViewModel.ModDescription = customModificationViewModel.ModName;
                customModificationViewModel.ModName = SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationName;
                // The modification goes into both the terminus's modification lists and the
                // collection shown in the UI. The selected count is recomputed after the add, so
                // it includes the new entry.
                SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                SelectedProteoformViewModel.SelectedTerminusViewModel.CustomModificationCollection.Add(customModificationViewModel);
                SelectedProteoformViewModel.SelectedTerminusViewModel.SelectedCustomModificationCollectionCount = SelectedProteoformViewModel.SelectedTerminusViewModel.CustomModificationCollection.Where(x => x.IsSelected).Count();
                SelectedProteoformViewModel.SelectedTerminusViewModel.SelectedCustomModificationCollection.Add(customModificationViewModel);
            }
            // The pending inputs are cleared whether or not the modification was added, including
            // the average mass, which this handler never reads.
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationAveMass = null;
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass = null;
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula = null;
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationName = null;
        }

        /// <summary>
        /// Applies the same checks, labelling and list updates as the terminus handler, but to the
        /// selected amino acid of the proteoform.
        /// </summary>
        public void AddProteoformCustomFormulaPtm_OnClick(object sender, RoutedEventArgs e)
        {
            bool valid = true;
            if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists != null)
            {
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                        valid = false;
                    }
                }
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null)
                {
                    if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Mass Modification.");
                        valid = false;
                    }
                }
            }
            if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null)
            {
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
                {
                    valid = false;
                    MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                }
            }
            if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
            {
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
                {
                    try
                    {
                        ChemicalFormula.ParseString(SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula, _provider!).GetMass(MassType.Monoisotopic);
                    }
                    catch (Exception)
                    {
                        valid = false;

                        MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                    }

                }

            }
            // Only an entry that passed every check reaches here. Because of the order of the
            // label assignments below, a mass always wins over a formula when both exist.
            if (valid)
            {

                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass != null)
                {
                    customModificationViewModel.MonoMass = SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass;
                }
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
                {
                    customModificationViewModel.Formula = SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
                }
                if (customModificationViewModel.MonoMass == null && customModificationViewModel.Formula != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customModificationViewModel.Formula, _provider!).GetMass(MassType.Monoisotopic), 3)})";
                }
                else if (customModificationViewModel.Formula == null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass}";
                }
                if (customModificationViewModel.Formula != null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass}";
                    MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }

                customModificationViewModel.IsAlwaysPresent = false;
                customModificationViewModel.IsEnabled = true;
                customModificationViewModel.IsSelected = true;
                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";
                customModificationViewModel.ModDescription = customModificationViewModel.ModName;
                // As for termini, the computed label becomes the description and the user's name
                // becomes ModName.
                customModificationViewModel.ModName = SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName;
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected).Count();
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(customModificationViewModel);
            }
            // Inputs reset on every click, so a rejected entry must be typed in again.
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationAveMass = null;
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass = null;
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = null;
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName = null;
        }

        /// <summary>
        /// Writes the total proteoform count across isoforms to the global label, with a leading
        /// space. Values below 100000 are shown as whole numbers with the culture's group
        /// separators, for example 99999 as 99,999 in English cultures. Larger values use
        /// scientific form with one optional decimal, for example 1234567 as 1.2E6 and 100000 as
        /// 1E5.
        /// </summary>
        private void SetGlobalProteoformCount(BigInteger count)
        {
            try
            {
                if (count < 100000)
                {
                    globalProteoformCount!.Text = $" {count:n0}";
                }
                else
                {
                    globalProteoformCount!.Text = $" {count:0.#E0}";
                }
                // Alignment is set again on each update, which keeps the text anchored
                // bottom-left.
                globalProteoformCount.VerticalAlignment = VerticalAlignment.Bottom;
                globalProteoformCount.HorizontalAlignment = HorizontalAlignment.Left;
            }
            catch (Exception)
            {
                // Any failure while formatting or writing the label, including a missing label
                // element, only shows a message.
                MessageBox.Show("Error calculating proteoform count.");
            }
        }

        /// <summary>
        /// Uses the same formatting as the global count, here for the number of proteoform view
        /// models actually created across all isoforms.
        /// </summary>
        private void SetGlobalExpandedProteoformCount(BigInteger count)
        {
            try
            {
                if (count < 100000)
                {
                    globalExpandedProteoformCount!.Text = $" {count:n0}";
                }
                else
                {
                    globalExpandedProteoformCount!.Text = $" {count:0.#E0}";
                }
                globalExpandedProteoformCount.VerticalAlignment = VerticalAlignment.Bottom;
                globalExpandedProteoformCount.HorizontalAlignment = HorizontalAlignment.Left;
            }
            catch (Exception)
            {
                MessageBox.Show("Error calculating proteoform count.");
            }
        }

        /// <summary>
        /// Uses the same formatting again, here for the proteoform view models of the currently
        /// selected isoform.
        /// </summary>
        private void SetIsoformProteoformCount(BigInteger count)
        {
            try
            {
                if (count < 100000)
                {
                    proteoformCount!.Text = $" {count:n0}";
                }
                else
                {
                    proteoformCount!.Text = $" {count:0.#E0}";
                }
                proteoformCount.VerticalAlignment = VerticalAlignment.Bottom;
                proteoformCount.HorizontalAlignment = HorizontalAlignment.Left;
            }
            catch (Exception)
            {
                MessageBox.Show("Error calculating proteoform count.");
            }
        }

        private void SetExcludedIsoformProteoformCount(BigInteger count)
        {

        }

        /// <summary>
        /// Each wrapper below stores its value in a dependency property through GetValue and
        /// SetValue rather than in a field. Bindings and the registered change callbacks therefore
        /// observe every assignment.
        /// </summary>
        public string ShowIsoform
        {
            get => (string)GetValue(ShowIsoformProperty);
            set => SetValue(ShowIsoformProperty, value);
        }

        /// <summary>
        /// Its change callback compares the value with the exact string "Visible" to choose which
        /// mode toggle is checked.
        /// </summary>
        public string ShowProteoform
        {
            get => (string)GetValue(ShowProteoformProperty);
            set => SetValue(ShowProteoformProperty, value);
        }

        public string IsoformGridRowSpan
        {
            get => (string)GetValue(IsoformGridRowSpanProperty);
            set => SetValue(IsoformGridRowSpanProperty, value);
        }

        public string ShowProteoformRadio
        {
            get => (string)GetValue(ShowProteoformRadioProperty);
            set => SetValue(ShowProteoformRadioProperty, value);
        }

        public string ShowIsoformRadio
        {
            get => (string)GetValue(ShowIsoformRadioProperty);
            set => SetValue(ShowIsoformRadioProperty, value);
        }

        /// <summary>
        /// Setting this replaces the whole collection the control displays. LoadIsoformViewModels
        /// and the selection callback assign the shared first list here.
        /// </summary>
        public ObservableCollection<IsoformViewModel> IsoformViewModels
        {
            get => (ObservableCollection<IsoformViewModel>)GetValue(IsoformViewModelsProperty);
            set => SetValue(IsoformViewModelsProperty, value);
        }

        /// <summary>
        /// Assigning a different isoform runs SelectedIsoformViewModelChanged, which rebuilds
        /// selection state and recomputes counts.
        /// </summary>
        public IsoformViewModel SelectedIsoformViewModel
        {
            get => (IsoformViewModel)GetValue(SelectedIsoformViewModelProperty);
            set => SetValue(SelectedIsoformViewModelProperty, value);
        }

        /// <summary>
        /// The add-custom-modification handlers read their pending inputs from this proteoform's
        /// selected terminus and residue, so it must be set before they run.
        /// </summary>
        public ProteoformViewModel SelectedProteoformViewModel
        {
            get => (ProteoformViewModel)GetValue(SelectedProteoformViewModelProperty);
            set => SetValue(SelectedProteoformViewModelProperty, value);
        }

        /// <summary>
        /// Supplies the chemistry data used to parse formulas. Its change callback copies it into
        /// the static provider shared by all instances.
        /// </summary>
        public ICoreInformationProvider InformationProvider
        {
            get => (ICoreInformationProvider)GetValue(InformationProviderProperty);
            set => SetValue(InformationProviderProperty, value);
        }

        /// <summary>
        /// Copies the new provider into the static field first, so the dictionary load and later
        /// formula parsing use it. The modification dictionary is loaded only while the static flag
        /// is unset and only when EnsureRequirementsSet reports the prerequisites are present.
        /// Otherwise loading waits for a later isoform selection.
        /// </summary>
        private static void InformationProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newInformationProvider = e.NewValue as ICoreInformationProvider;
            var oldInformationProvider = e.OldValue as ICoreInformationProvider;
            try
            {
                _provider = newInformationProvider;
                if (!AminoAcidModificationRoleListDictionaryLoaded)
                {
                    if (EnsureRequirementsSet())
                    {
                        LoadAminoAcidModificationRoleListDictionary();
                        AminoAcidModificationRoleListDictionaryLoaded = true;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error loading: info provider");
            }
        }

        /// <summary>
        /// Its change callback copies the mapper into a static field shared by all instances of the
        /// control.
        /// </summary>
        public IUniprotModificationMapper UniprotModificationMapper
        {
            get => (IUniprotModificationMapper)GetValue(UniprotModificationMapperProperty);
            set => SetValue(UniprotModificationMapperProperty, value);
        }

        private static void UniprotModificationMapperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newUniprotModificationMapper = e.NewValue as IUniprotModificationMapper;
            var oldUniprotModificationMapper = e.OldValue as IUniprotModificationMapper;
            try
            {
                _uniprotModificationMapper = newUniprotModificationMapper;
            }
            catch (Exception)
            {
                MessageBox.Show("Error loading: info provider");
            }
        }

        private static void ShowIsoformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void IsoformGridRowSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void ShowIsoformRadioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the two mode toggles in step with ShowProteoform. The string "Visible" checks the
        /// second toggle, and any other value, including null, checks the first. In both cases
        /// ToggleMode2_OnClick then runs directly with null event args to apply the mode. Nothing
        /// happens while either toggle element does not exist yet.
        /// </summary>
        private static void ShowProteoformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TDAnnotatorUserControl userControl = d as TDAnnotatorUserControl;
            if (e.NewValue as string == "Visible")
            {
                if (userControl.toggleMode != null && userControl.toggleMode2 != null)
                {
                    userControl.toggleMode.IsChecked = false;
                    userControl.toggleMode2.IsChecked = true;
                    userControl.ToggleMode2_OnClick(d, null);
                }
            }
            else
            {
                if (userControl.toggleMode != null && userControl.toggleMode2 != null)
                {
                    userControl.toggleMode.IsChecked = true;
                    userControl.toggleMode2.IsChecked = false;
                    userControl.ToggleMode2_OnClick(d, null);
                }
            }
        }

        private static void ShowProteoformRadioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when a different isoform is selected. It moves the property-changed subscription
        /// from the old isoform to the new one and records the new one in static state. Once
        /// requirements are met, it loads shared data, prepares the sequence display, restores
        /// residue selection, selects a proteoform and refreshes all counts.
        /// </summary>
        private static void SelectedIsoformViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TDAnnotatorUserControl? userControl = d as TDAnnotatorUserControl;
            var newIsoformViewModel = e.NewValue as IsoformViewModel;
            var oldIsoformViewModel = e.OldValue as IsoformViewModel;
            // The handler is created once per control and cached, because unsubscribing needs the
            // same delegate instance that was subscribed. A fresh lambda here would leave the old
            // isoform still wired to this control.
            var isoformPropertyChangedHandler = userControl!._isoformViewModelPropertyChangedHandler ??= new System.ComponentModel.PropertyChangedEventHandler((s, ev) => IsoformViewModel_PropertyChanged(s, ev, userControl));
            if (oldIsoformViewModel != null)
            {
                oldIsoformViewModel.PropertyChanged -= isoformPropertyChangedHandler;
            }
            if (newIsoformViewModel != null)
            {
                newIsoformViewModel.PropertyChanged += isoformPropertyChangedHandler;
            }
            // This static field is overwritten by every control instance, and is set to null when
            // the selection is cleared.
            FirstIsoformViewModel = newIsoformViewModel;

            if (EnsureRequirementsSet())
            {
                // Until the isoform list has been loaded, the control falls back to the shared
                // first list, provided that list has entries.
                if (!IsoformViewModelsLoaded)
                {
                    if (FirstIsoformViewModels.Count > 0)
                    {
                        ((TDAnnotatorUserControl)d).IsoformViewModels = FirstIsoformViewModels;
                    }
                }
                // Loads the dictionary here if the provider callback could not, because
                // requirements were not yet met at that time.
                if (!AminoAcidModificationRoleListDictionaryLoaded)
                {
                    LoadAminoAcidModificationRoleListDictionary();
                    AminoAcidModificationRoleListDictionaryLoaded = true;
                }
                try
                {
                    if (newIsoformViewModel != null)
                    {
                        // The display info is built only on the first selection and reused
                        // afterwards. The last argument says whether the isoform's mass is within
                        // the current maximum.
                        if (newIsoformViewModel.SequenceDisplayInfo == null)
                        {
                            newIsoformViewModel.SetIsoformViewModelSequenceDisplayInfo(newIsoformViewModel.ProteinAnnotatorProteinIsoform, _provider, _activeFeatureSetModsPerAminoAcid, (newIsoformViewModel.Mass <= CurrentMaxIsoformMass));
                        }
                        // With no residue selected yet, the first residue of the sequence becomes
                        // the selection. First throws on an empty sequence, and the catch below
                        // reports that.
                        if (newIsoformViewModel.SelectedAminoAcid == null)
                        {
                            newIsoformViewModel.SequenceDisplayInfo.Sequence.First().IsSelected = true;
                            newIsoformViewModel.SelectedAminoAcid = newIsoformViewModel.SequenceDisplayInfo.Sequence.First();
                        }
                        else
                        {
                            // IonNumber is 1-based, so residue 5 maps to index 4 of
                            // AminoAcidViewModels. The selected point and custom modifications of
                            // that residue are appended to its selected collections.
                            var currentAminoAcidViewModel = newIsoformViewModel.AminoAcidViewModels[newIsoformViewModel.SelectedAminoAcid.IonNumber - 1];
                            if (currentAminoAcidViewModel.ModificationsForSelection != null)
                            {
                                foreach (var point in currentAminoAcidViewModel.ModificationsForSelection)
                                {
                                    if (point.IsSelected)
                                    {
                                        currentAminoAcidViewModel.SelectedModificationsCollection.Add(point);
                                    }
                                }
                            }
                            if (currentAminoAcidViewModel.CustomModificationCollection != null)
                            {
                                foreach (var custom in currentAminoAcidViewModel.CustomModificationCollection)
                                {
                                    if (custom.IsSelected)
                                    {
                                        currentAminoAcidViewModel.SelectedCustomModificationCollection.Add(custom);
                                    }
                                }
                            }
                            newIsoformViewModel.SequenceDisplayInfo.Sequence.First().IsSelected = false;
                            // Every residue gets a new modification brush, and only the position
                            // matching the selected IonNumber stays selected. Sequence and
                            // AminoAcidViewModels are indexed together by i, so they must share
                            // order and length.
                            for (int i = 0; i < newIsoformViewModel.SequenceDisplayInfo.Sequence.Count; i++)
                            {
                                newIsoformViewModel.SequenceDisplayInfo.Sequence[i].ModificationBrush = newIsoformViewModel.GetLinearGradientBrush(newIsoformViewModel.AminoAcidViewModels[i]);
                                if (i == newIsoformViewModel.SelectedAminoAcid.IonNumber - 1)
                                {
                                    newIsoformViewModel.SequenceDisplayInfo.Sequence[i].IsSelected = true;
                                }
                                else
                                {
                                    newIsoformViewModel.SequenceDisplayInfo.Sequence[i].IsSelected = false;
                                }
                            }
                        }
                        // An isoform with no proteoform list gets an empty one. Its shown count is
                        // then 0 and the excluded count equals its full ProteoformCount.
                        if (newIsoformViewModel.ProteoformViewModels == null)
                        {
                            newIsoformViewModel.ProteoformViewModels = new ObservableCollection<ProteoformViewModel>();
                            userControl.SetIsoformProteoformCount(newIsoformViewModel.ProteoformViewModels.Count);
                            userControl.SetExcludedIsoformProteoformCount(newIsoformViewModel.ProteoformCount - newIsoformViewModel.ProteoformViewModels.Count);
                            newIsoformViewModel.ExpandedProteoformCount = newIsoformViewModel.ProteoformViewModels.Count;
                        }
                        // When proteoforms exist, the first becomes the control's selected
                        // proteoform, and the counts show how many were created out of
                        // ProteoformCount.
                        if (newIsoformViewModel.ProteoformViewModels.Count > 0)
                        {
                            ((TDAnnotatorUserControl)d).SelectedProteoformViewModel = newIsoformViewModel.ProteoformViewModels.First();
                            userControl.SetIsoformProteoformCount(newIsoformViewModel.ProteoformViewModels.Count);
                            userControl.SetExcludedIsoformProteoformCount(newIsoformViewModel.ProteoformCount - newIsoformViewModel.ProteoformViewModels.Count);
                            newIsoformViewModel.ExpandedProteoformCount = newIsoformViewModel.ProteoformViewModels.Count;
                        }
                        // The static current isoform is updated before the isoform recomputes its
                        // own count.
                        _currentIsoformViewModel = newIsoformViewModel;
                        newIsoformViewModel.UpdateProteoformCountOnChange();
                        // The global total sums ProteoformCount over every current isoform. The
                        // expanded total counts only created view models and skips isoforms with
                        // no list. For example, isoforms with ProteoformCount 10 and 3, holding 4
                        // and no view models, give 13 and 4. BigInteger keeps large totals from
                        // overflowing.
                        BigInteger globalProteoform = 0;
                        BigInteger expandedGlobalProteoform = 0;
                        foreach (var indivIsoformViewModel in _currentIsoformViewModels)
                        {
                            globalProteoform += indivIsoformViewModel.ProteoformCount;
                            if (indivIsoformViewModel.ProteoformViewModels != null)
                            {
                                expandedGlobalProteoform += indivIsoformViewModel.ProteoformViewModels.Count;
                            }
                        }
                        userControl.SetGlobalProteoformCount(globalProteoform);
                        userControl.SetGlobalExpandedProteoformCount(expandedGlobalProteoform);
                        // Raises a notification under the name SelectedIsoformViewModelChanged
                        // rather than a property name, so listeners must match that exact string.
                        newIsoformViewModel.RaisePropertyChanged("SelectedIsoformViewModelChanged");
                    }
                }
                catch (Exception)
                {
                    // A failure anywhere in the preparation above is reported with the isoform's
                    // accession, and the remaining steps are skipped.
                    MessageBox.Show($"Error loading: {newIsoformViewModel.Accession}");
                }

            }
        }

        /// <summary>
        /// Holds the cached delegate used to subscribe and unsubscribe isoform property changes. It
        /// is kept per instance so that each control removes only its own handler.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler? _isoformViewModelPropertyChangedHandler;

        /// <summary>
        /// Points this control's IsoformViewModels at the shared first list held in static state.
        /// </summary>
        private void LoadIsoformViewModels()
        {
            IsoformViewModels = FirstIsoformViewModels;
        }
    }
}
