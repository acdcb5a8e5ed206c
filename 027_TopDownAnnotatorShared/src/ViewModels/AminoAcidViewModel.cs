/*
 * Holds the editable state of one residue in a sequence as a bindable MvvmLight view model. The
 * residue is identified by Symbol and Index. The state covers point, custom and glycan
 * modification selections, draft values for a new custom modification, and a pair of flags per
 * substitute amino acid letter. Turning an Include flag on calls AddSNP, which records a
 * SingleNucleotidePolymorphism from Symbol to that letter at Index in both the shared
 * ModificationLists and the local SelectedSNPsCollection; turning it off calls RemoveSNP, which
 * drops matching entries from both. CheckSNP and DisableSNP turn a one-letter string into a write
 * to the matching Include or Enabled flag. Each setter reads Index, Symbol and ModificationLists
 * at the moment of change, so those must be assigned before any Include flag changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using TopDown.Windows;
using System.Windows.Controls;
using TopDown.Tools;
using GalaSoft.MvvmLight.Messaging;
using Syncfusion.SfSkinManager;
using TopDownProteomics;
using Syncfusion.UI.Xaml.Grid;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Processing;
using TopDown.Database;
using System.Collections.Concurrent;
using TopDown.IO;
using TopDown.Interfaces;
using TopDownProteomics.Digestion;
using TopDownProteomics.Data;

namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// Derives from ViewModelBase, whose RaisePropertyChanged(string) is what each property with a
    /// backing field calls. The string passed is the public const placed just above that property,
    /// and its text equals the property's name.
    /// </summary>
    public class AminoAcidViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// The residue's own one-letter code. AddSNP stores it as OriginalAminoAcid on each new
        /// entry, so it has to hold its final value before any Include flag is switched on.
        /// </summary>
        public string Symbol
        {
            get; set;
        }

        /// <summary>
        /// Position of the residue. It is stored into each SNP built by AddSNP, and together with
        /// Symbol and the new letter it decides whether ModificationLists already holds a
        /// duplicate.
        /// </summary>
        public int Index
        {
            get; set;
        }

        /// <summary>
        /// Shared container whose SingleNucleotidePolymorphisms list AddSNP scans and appends to,
        /// and RemoveSNP removes from. Nothing in this class creates it, so it must be assigned
        /// before an Include flag changes, or those calls throw NullReferenceException.
        /// </summary>
        public IndexModifications ModificationLists { get; set; }

        public const string ModificationsForSelectionPropertyName = "ModificationsForSelection";

        /// <summary>
        /// Starts null, and no method in this class fills it, so bindings see null until an owner
        /// assigns a collection.
        /// </summary>
        private ObservableCollection<PointModificationRoleViewModel> _modificationsForSelection = null;

        public ObservableCollection<PointModificationRoleViewModel> ModificationsForSelection
        {
            get
            {
                return _modificationsForSelection;
            }

            set
            {
                // Assigning the same instance does not return early. PropertyChanged is raised
                // here and again after the assignment, so an unchanged reference fires the event
                // twice and bindings re-read the collection, while a new reference fires it once.
                if (_modificationsForSelection == value)
                {
                    RaisePropertyChanged(ModificationsForSelectionPropertyName);
                }

                _modificationsForSelection = value;
                RaisePropertyChanged(ModificationsForSelectionPropertyName);
            }
        }



        public const string SelectedModificationsCollectionPropertyName = "SelectedModificationsCollection";

        /// <summary>
        /// Starts null and is only ever replaced through the setter or by an owner. Items are added
        /// to or removed from the collection by whoever holds it, not by this class.
        /// </summary>
        private ObservableCollection<PointModificationRoleViewModel> _selectedModificationsCollection = null;

        /// <summary>
        /// Gets the SelectedModificationsCollection property.
        /// </summary>
        public ObservableCollection<PointModificationRoleViewModel> SelectedModificationsCollection
        {
            get
            {
                return _selectedModificationsCollection;
            }

            /// <summary>
            /// Sets the SelectedModificationsCollection property.
            /// </summary>
            set
            {
                // Same pattern as ModificationsForSelection: an unchanged reference still raises
                // PropertyChanged twice, a new reference once.
                if (_selectedModificationsCollection == value)
                {
                    RaisePropertyChanged(SelectedModificationsCollectionPropertyName);

                }

                _selectedModificationsCollection = value;
                RaisePropertyChanged(SelectedModificationsCollectionPropertyName);

            }
        }

        public const string SelectedModificationsCollectionCountPropertyName = "SelectedModificationsCollectionCount";

        /// <summary>
        /// Display count kept separately from SelectedModificationsCollection. No code here
        /// recomputes it when that collection changes, so it only moves when assigned.
        /// </summary>
        private int _selectedModificationsCollectionCount = 0;

        public int SelectedModificationsCollectionCount
        {
            get
            {
                return _selectedModificationsCollectionCount;
            }

            set
            {
                // Equal values return early, so assigning the same count raises nothing. This
                // differs from the collection setters above, which notify even on an unchanged
                // value.
                if (_selectedModificationsCollectionCount == value)
                {
                    return;
                }

                _selectedModificationsCollectionCount = value;
                RaisePropertyChanged(SelectedModificationsCollectionCountPropertyName);
            }
        }



        public const string SelectedCustomModificationPropertyName = "SelectedCustomModification";

        /// <summary>
        /// Single current item for custom modifications, compared by reference in the setter, so
        /// assigning an equal but distinct object still counts as a change.
        /// </summary>
        private CustomModificationViewModel _selectedCustomModification = null;

        /// <summary>
        /// Gets the SelectedCustomModification property.
        /// </summary>
        public CustomModificationViewModel SelectedCustomModification
        {
            get
            {
                return _selectedCustomModification;
            }

            /// <summary>
            /// Sets the SelectedCustomModification property.
            /// </summary>
            set
            {
                // Reference equality on a class type: the same object returns early, and null to
                // null also raises nothing.
                if (_selectedCustomModification == value)
                {
                    return;
                }

                _selectedCustomModification = value;
                RaisePropertyChanged(SelectedCustomModificationPropertyName);
            }
        }



        public const string CustomModificationCollectionPropertyName = "CustomModificationCollection";

        /// <summary>
        /// Public field, so writing _customModificationCollection directly skips the
        /// PropertyChanged that the property setter raises; bindings only learn of changes made
        /// through CustomModificationCollection.
        /// </summary>
        public ObservableCollection<CustomModificationViewModel> _customModificationCollection = null;

        public ObservableCollection<CustomModificationViewModel> CustomModificationCollection
        {
            get
            {
                return _customModificationCollection;
            }

            set
            {
                // Like the other list-valued setters above, an unchanged reference raises
                // PropertyChanged twice instead of returning.
                if (_customModificationCollection == value)
                {
                    RaisePropertyChanged(CustomModificationCollectionPropertyName);
                }

                _customModificationCollection = value;
                RaisePropertyChanged(CustomModificationCollectionPropertyName);
            }
        }

        public const string SelectedCustomModificationCollectionCountPropertyName = "SelectedCustomModificationCollectionCount";

        /// <summary>
        /// Independent of SelectedCustomModificationCollection; like the other count, it changes
        /// only when assigned and raises PropertyChanged only on a different value.
        /// </summary>
        private int _selectedCustomModificationCollectionCount = 0;

        public int SelectedCustomModificationCollectionCount
        {
            get
            {
                return _selectedCustomModificationCollectionCount;
            }

            set
            {
                if (_selectedCustomModificationCollectionCount == value)
                {
                    return;
                }

                _selectedCustomModificationCollectionCount = value;
                RaisePropertyChanged(SelectedCustomModificationCollectionCountPropertyName);
            }
        }




        public const string SelectedCustomModificationCollectionPropertyName = "SelectedCustomModificationCollection";

        /// <summary>
        /// Public field: assigning it directly bypasses the notification in
        /// SelectedCustomModificationCollection.
        /// </summary>
        public ObservableCollection<CustomModificationViewModel> _selectedCustomModificationCollection = null;

        /// <summary>
        /// Gets the SelectedCustomModificationCollection property.
        /// </summary>
        public ObservableCollection<CustomModificationViewModel> SelectedCustomModificationCollection
        {
            get
            {
                return _selectedCustomModificationCollection;
            }

            /// <summary>
            /// Sets the SelectedCustomModificationCollection property.
            /// </summary>
            set
            {
                // An unchanged reference again notifies twice; a new reference notifies once after
                // it is stored.
                if (_selectedCustomModificationCollection == value)
                {
                    RaisePropertyChanged(SelectedCustomModificationCollectionPropertyName);
                }

                _selectedCustomModificationCollection = value;
                RaisePropertyChanged(SelectedCustomModificationCollectionPropertyName);
            }
        }


        public const string SelectedSNPsCollectionPropertyName = "SelectedSNPsCollection";

        /// <summary>
        /// Starts null and is created on first use by AddSNP. As a public field it can also be
        /// replaced without any PropertyChanged being raised.
        /// </summary>
        public ObservableCollection<SingleNucleotidePolymorphism> _selectedSNPsCollection = null;

        public ObservableCollection<SingleNucleotidePolymorphism> SelectedSNPsCollection
        {
            get
            {
                return _selectedSNPsCollection;
            }

            set
            {
                // Unlike most other list-valued setters here, this one returns early on the same
                // instance, so the lazy creation in AddSNP raises PropertyChanged exactly once.
                if (_selectedSNPsCollection == value)
                {
                    return;
                }

                _selectedSNPsCollection = value;
                RaisePropertyChanged(SelectedSNPsCollectionPropertyName);
            }
        }



        //Start of dynamic list of aminoacids
        //Enable SNP List
        public const string EnabledASNPPropertyName = "EnabledASNP";
        /// <summary>
        /// Each Enabled flag starts true. In this class only DisableSNP writes them, and only ever
        /// to false; nothing shown sets one back to true.
        /// </summary>
        private bool _enabledASNP = true;
        /// <summary>
        /// Only read by bindings. Neither the Include setters nor AddSNP check it, so a letter
        /// whose Enabled flag is false can still be added through IncludeASNP or CheckSNP.
        /// </summary>
        public bool EnabledASNP
        {
            get
            {
                return _enabledASNP;
            }

            set
            {
                // Equal values return without raising PropertyChanged, so calling DisableSNP twice
                // for the same letter raises the event only the first time.
                if (_enabledASNP == value)
                {
                    return;
                }

                _enabledASNP = value;
                RaisePropertyChanged(EnabledASNPPropertyName);
            }
        }

        public const string EnabledCSNPPropertyName = "EnabledCSNP";
        private bool _enabledCSNP = true;
        public bool EnabledCSNP
        {
            get
            {
                return _enabledCSNP;
            }

            set
            {
                if (_enabledCSNP == value)
                {
                    return;
                }

                _enabledCSNP = value;
                RaisePropertyChanged(EnabledCSNPPropertyName);
            }
        }

        public const string EnabledDSNPPropertyName = "EnabledDSNP";
        private bool _enabledDSNP = true;
        public bool EnabledDSNP
        {
            get
            {
                return _enabledDSNP;
            }

            set
            {
                if (_enabledDSNP == value)
                {
                    return;
                }

                _enabledDSNP = value;
                RaisePropertyChanged(EnabledDSNPPropertyName);
            }
        }

        public const string EnabledESNPPropertyName = "EnabledESNP";
        private bool _enabledESNP = true;
        public bool EnabledESNP
        {
            get
            {
                return _enabledESNP;
            }

            set
            {
                if (_enabledESNP == value)
                {
                    return;
                }

                _enabledESNP = value;
                RaisePropertyChanged(EnabledESNPPropertyName);
            }
        }

        public const string EnabledFSNPPropertyName = "EnabledFSNP";
        private bool _enabledFSNP = true;
        public bool EnabledFSNP
        {
            get
            {
                return _enabledFSNP;
            }

            set
            {
                if (_enabledFSNP == value)
                {
                    return;
                }

                _enabledFSNP = value;
                RaisePropertyChanged(EnabledFSNPPropertyName);
            }
        }

        public const string EnabledGSNPPropertyName = "EnabledGSNP";
        /// <summary>
        /// Backing field for EnabledGSNP. The event name comes from EnabledGSNPPropertyName, not
        /// from the field name, so bindings depend only on the constant.
        /// </summary>
        private bool _enableGSNP = true;
        public bool EnabledGSNP
        {
            get
            {
                return _enableGSNP;
            }

            set
            {
                if (_enableGSNP == value)
                {
                    return;
                }

                _enableGSNP = value;
                RaisePropertyChanged(EnabledGSNPPropertyName);
            }
        }

        public const string EnabledHSNPPropertyName = "EnabledHSNP";
        private bool _enabledHSNP = true;
        public bool EnabledHSNP
        {
            get
            {
                return _enabledHSNP;
            }

            set
            {
                if (_enabledHSNP == value)
                {
                    return;
                }

                _enabledHSNP = value;
                RaisePropertyChanged(EnabledHSNPPropertyName);
            }
        }

        public const string EnabledISNPPropertyName = "EnabledISNP";
        private bool _enabledISNP = true;
        public bool EnabledISNP
        {
            get
            {
                return _enabledISNP;
            }

            set
            {
                if (_enabledISNP == value)
                {
                    return;
                }

                _enabledISNP = value;
                RaisePropertyChanged(EnabledISNPPropertyName);
            }
        }

        public const string EnabledKSNPPropertyName = "EnabledKSNP";
        private bool _enabledKSNP = true;
        public bool EnabledKSNP
        {
            get
            {
                return _enabledKSNP;
            }

            set
            {
                if (_enabledKSNP == value)
                {
                    return;
                }

                _enabledKSNP = value;
                RaisePropertyChanged(EnabledKSNPPropertyName);
            }
        }

        public const string EnabledLSNPPropertyName = "EnabledLSNP";
        /// <summary>
        /// _enableLSNP backs EnabledLSNP. As with G and P, the constant passed to
        /// RaisePropertyChanged is what listeners match on.
        /// </summary>
        private bool _enableLSNP = true;
        public bool EnabledLSNP
        {
            get
            {
                return _enableLSNP;
            }

            set
            {
                if (_enableLSNP == value)
                {
                    return;
                }

                _enableLSNP = value;
                RaisePropertyChanged(EnabledLSNPPropertyName);
            }
        }

        public const string EnabledMSNPPropertyName = "EnabledMSNP";
        private bool _enabledMSNP = true;
        public bool EnabledMSNP
        {
            get
            {
                return _enabledMSNP;
            }

            set
            {
                if (_enabledMSNP == value)
                {
                    return;
                }

                _enabledMSNP = value;
                RaisePropertyChanged(EnabledMSNPPropertyName);
            }
        }

        public const string EnabledNSNPPropertyName = "EnabledNSNP";
        private bool _enabledNSNP = true;
        public bool EnabledNSNP
        {
            get
            {
                return _enabledNSNP;
            }

            set
            {
                if (_enabledNSNP == value)
                {
                    return;
                }

                _enabledNSNP = value;
                RaisePropertyChanged(EnabledNSNPPropertyName);
            }
        }

        /// <summary>
        /// Reached from DisableSNP only by the exact string "O"; lowercase or longer strings fall
        /// to its default case.
        /// </summary>
        public const string EnabledOSNPPropertyName = "EnabledOSNP";
        private bool _enabledOSNP = true;
        public bool EnabledOSNP
        {
            get
            {
                return _enabledOSNP;
            }

            set
            {
                if (_enabledOSNP == value)
                {
                    return;
                }

                _enabledOSNP = value;
                RaisePropertyChanged(EnabledOSNPPropertyName);
            }
        }

        public const string EnabledPSNPPropertyName = "EnabledPSNP";
        private bool _enablePSNP = true;
        public bool EnabledPSNP
        {
            get
            {
                return _enablePSNP;
            }

            set
            {
                if (_enablePSNP == value)
                {
                    return;
                }

                _enablePSNP = value;
                RaisePropertyChanged(EnabledPSNPPropertyName);
            }
        }

        public const string EnabledQSNPPropertyName = "EnabledQSNP";
        private bool _enabledQSNP = true;
        public bool EnabledQSNP
        {
            get
            {
                return _enabledQSNP;
            }

            set
            {
                if (_enabledQSNP == value)
                {
                    return;
                }

                _enabledQSNP = value;
                RaisePropertyChanged(EnabledQSNPPropertyName);
            }
        }

        public const string EnabledRSNPPropertyName = "EnabledRSNP";
        private bool _enabledRSNP = true;
        public bool EnabledRSNP
        {
            get
            {
                return _enabledRSNP;
            }

            set
            {
                if (_enabledRSNP == value)
                {
                    return;
                }

                _enabledRSNP = value;
                RaisePropertyChanged(EnabledRSNPPropertyName);
            }
        }

        public const string EnabledSSNPPropertyName = "EnabledSSNP";
        private bool _enabledSSNP = true;
        public bool EnabledSSNP
        {
            get
            {
                return _enabledSSNP;
            }

            set
            {
                if (_enabledSSNP == value)
                {
                    return;
                }

                _enabledSSNP = value;
                RaisePropertyChanged(EnabledSSNPPropertyName);
            }
        }

        public const string EnabledTSNPPropertyName = "EnabledTSNP";
        private bool _enabledTSNP = true;
        public bool EnabledTSNP
        {
            get
            {
                return _enabledTSNP;
            }

            set
            {
                if (_enabledTSNP == value)
                {
                    return;
                }

                _enabledTSNP = value;
                RaisePropertyChanged(EnabledTSNPPropertyName);
            }
        }

        public const string EnabledUSNPPropertyName = "EnabledUSNP";
        private bool _enabledUSNP = true;
        public bool EnabledUSNP
        {
            get
            {
                return _enabledUSNP;
            }

            set
            {
                if (_enabledUSNP == value)
                {
                    return;
                }

                _enabledUSNP = value;
                RaisePropertyChanged(EnabledUSNPPropertyName);
            }
        }

        public const string EnabledVSNPPropertyName = "EnabledVSNP";
        private bool _enabledVSNP = true;
        public bool EnabledVSNP
        {
            get
            {
                return _enabledVSNP;
            }

            set
            {
                if (_enabledVSNP == value)
                {
                    return;
                }

                _enabledVSNP = value;
                RaisePropertyChanged(EnabledVSNPPropertyName);
            }
        }

        public const string EnabledWSNPPropertyName = "EnabledWSNP";
        private bool _enabledWSNP = true;
        public bool EnabledWSNP
        {
            get
            {
                return _enabledWSNP;
            }

            set
            {
                if (_enabledWSNP == value)
                {
                    return;
                }

                _enabledWSNP = value;
                RaisePropertyChanged(EnabledWSNPPropertyName);
            }
        }

        /// <summary>
        /// Last Enabled flag. The 22 letters with an Enabled flag are the same 22 that have Include
        /// flags and cases in DisableSNP and CheckSNP.
        /// </summary>
        public const string EnabledYSNPPropertyName = "EnabledYSNP";
        private bool _enabledYSNP = true;
        public bool EnabledYSNP
        {
            get
            {
                return _enabledYSNP;
            }

            set
            {
                if (_enabledYSNP == value)
                {
                    return;
                }

                _enabledYSNP = value;
                RaisePropertyChanged(EnabledYSNPPropertyName);
            }
        }



        //IsChecked Properties
        public const string IncludeASNPPropertyName = "IncludeASNP";
        /// <summary>
        /// Each Include flag starts false, and its setter returns early on an unchanged value. So
        /// the first assignment that gets through is always true, and RemoveSNP only runs after an
        /// earlier AddSNP for the same flag.
        /// </summary>
        private bool _includeASNP = false;
        public bool IncludeASNP
        {
            get
            {
                return _includeASNP;
            }

            set
            {
                if (_includeASNP == value)
                {
                    return;
                }

                // The field is stored before the SNP lists are touched, and PropertyChanged is
                // raised only after AddSNP or RemoveSNP returns, so listeners see the lists
                // already updated.
                _includeASNP = value;

                // Example: with Index 5 and Symbol "K", setting IncludeASNP to true calls
                // AddSNP(5, "K", "A"). That adds one K-to-A entry at 5 to both lists, unless
                // ModificationLists already holds one.
                if (_includeASNP == true)
                {
                    AddSNP(Index, Symbol, "A");
                }
                else if (_includeASNP == false)
                {
                    // If AddSNP had found the entry already in ModificationLists, it added nothing
                    // to the local selection. This call then finds no local "A" entry and leaves
                    // the shared one in place.
                    RemoveSNP(Index, Symbol, "A");
                }
                RaisePropertyChanged(IncludeASNPPropertyName);
            }
        }

        public const string IncludeCSNPPropertyName = "IncludeCSNP";
        private bool _includeCSNP = false;
        public bool IncludeCSNP
        {
            get
            {
                return _includeCSNP;
            }

            set
            {
                if (_includeCSNP == value)
                {
                    return;
                }

                _includeCSNP = value;

                if (_includeCSNP == true)
                {
                    // Same flow with "C" as the new letter. Index and Symbol are read at the
                    // moment of the change, so editing them afterwards does not alter entries
                    // already added.
                    AddSNP(Index, Symbol, "C");
                }
                else if (_includeCSNP == false)
                {
                    RemoveSNP(Index, Symbol, "C");
                }
                RaisePropertyChanged(IncludeCSNPPropertyName);
            }
        }

        public const string IncludeDSNPPropertyName = "IncludeDSNP";
        private bool _includeDSNP = false;
        public bool IncludeDSNP
        {
            get
            {
                return _includeDSNP;
            }

            set
            {
                if (_includeDSNP == value)
                {
                    return;
                }

                _includeDSNP = value;

                if (_includeDSNP == true)
                {
                    // If AddSNP throws, for example because ModificationLists is null, the field
                    // already holds true and PropertyChanged is not raised for this change.
                    AddSNP(Index, Symbol, "D");
                }
                else if (_includeDSNP == false)
                {
                    RemoveSNP(Index, Symbol, "D");
                }
                RaisePropertyChanged(IncludeDSNPPropertyName);
            }
        }

        public const string IncludeESNPPropertyName = "IncludeESNP";
        private bool _includeESNP = false;
        public bool IncludeESNP
        {
            get
            {
                return _includeESNP;
            }

            set
            {
                if (_includeESNP == value)
                {
                    return;
                }

                _includeESNP = value;

                if (_includeESNP == true)
                {
                    // No comparison is made between the new letter and Symbol, so setting
                    // IncludeESNP while Symbol is "E" creates an E-to-E entry.
                    AddSNP(Index, Symbol, "E");
                }
                else if (_includeESNP == false)
                {
                    RemoveSNP(Index, Symbol, "E");
                }
                RaisePropertyChanged(IncludeESNPPropertyName);
            }
        }

        public const string IncludeFSNPPropertyName = "IncludeFSNP";
        private bool _includeFSNP = false;
        public bool IncludeFSNP
        {
            get
            {
                return _includeFSNP;
            }

            set
            {
                if (_includeFSNP == value)
                {
                    return;
                }

                _includeFSNP = value;

                if (_includeFSNP == true)
                {
                    // Switching F off later removes F entries from the local selection regardless
                    // of their index, since RemoveSNP matches on the new letter.
                    AddSNP(Index, Symbol, "F");
                }
                else if (_includeFSNP == false)
                {
                    RemoveSNP(Index, Symbol, "F");
                }
                RaisePropertyChanged(IncludeFSNPPropertyName);
            }
        }

        public const string IncludeGSNPPropertyName = "IncludeGSNP";
        private bool _includeGSNP = false;
        public bool IncludeGSNP
        {
            get
            {
                return _includeGSNP;
            }

            set
            {
                if (_includeGSNP == value)
                {
                    return;
                }

                _includeGSNP = value;

                if (_includeGSNP == true)
                {
                    // Several letters can be selected at one residue: turning G on after A leaves
                    // two entries at the same Index that differ only in NewAminoAcid.
                    AddSNP(Index, Symbol, "G");
                }
                else if (_includeGSNP == false)
                {
                    RemoveSNP(Index, Symbol, "G");
                }
                RaisePropertyChanged(IncludeGSNPPropertyName);
            }
        }

        public const string IncludeHSNPPropertyName = "IncludeHSNP";
        private bool _includeHSNP = false;
        public bool IncludeHSNP
        {
            get
            {
                return _includeHSNP;
            }

            set
            {
                if (_includeHSNP == value)
                {
                    return;
                }

                _includeHSNP = value;

                if (_includeHSNP == true)
                {
                    AddSNP(Index, Symbol, "H");
                }
                else if (_includeHSNP == false)
                {
                    RemoveSNP(Index, Symbol, "H");
                }
                RaisePropertyChanged(IncludeHSNPPropertyName);
            }
        }

        public const string IncludeISNPPropertyName = "IncludeISNP";
        private bool _includeISNP = false;
        public bool IncludeISNP
        {
            get
            {
                return _includeISNP;
            }

            set
            {
                if (_includeISNP == value)
                {
                    return;
                }

                _includeISNP = value;

                if (_includeISNP == true)
                {
                    // CheckSNP("I") lands here by setting IncludeISNP to true. A second
                    // CheckSNP("I") is ignored by the early return above, so no second entry is
                    // attempted.
                    AddSNP(Index, Symbol, "I");
                }
                else if (_includeISNP == false)
                {
                    RemoveSNP(Index, Symbol, "I");
                }
                RaisePropertyChanged(IncludeISNPPropertyName);
            }
        }

        public const string IncludeKSNPPropertyName = "IncludeKSNP";
        private bool _includeKSNP = false;
        public bool IncludeKSNP
        {
            get
            {
                return _includeKSNP;
            }

            set
            {
                if (_includeKSNP == value)
                {
                    return;
                }

                _includeKSNP = value;

                if (_includeKSNP == true)
                {
                    AddSNP(Index, Symbol, "K");
                }
                else if (_includeKSNP == false)
                {
                    RemoveSNP(Index, Symbol, "K");
                }
                RaisePropertyChanged(IncludeKSNPPropertyName);
            }
        }

        public const string IncludeLSNPPropertyName = "IncludeLSNP";
        private bool _includeLSNP = false;
        public bool IncludeLSNP
        {
            get
            {
                return _includeLSNP;
            }

            set
            {
                if (_includeLSNP == value)
                {
                    return;
                }

                _includeLSNP = value;

                if (_includeLSNP == true)
                {
                    // The letter is a fixed uppercase string. AddSNP compares it with == against
                    // stored NewAminoAcid values, so entries stored with a different case would
                    // not count as duplicates.
                    AddSNP(Index, Symbol, "L");
                }
                else if (_includeLSNP == false)
                {
                    RemoveSNP(Index, Symbol, "L");
                }
                RaisePropertyChanged(IncludeLSNPPropertyName);
            }
        }

        public const string IncludeMSNPPropertyName = "IncludeMSNP";
        private bool _includeMSNP = false;
        public bool IncludeMSNP
        {
            get
            {
                return _includeMSNP;
            }

            set
            {
                if (_includeMSNP == value)
                {
                    return;
                }

                _includeMSNP = value;

                if (_includeMSNP == true)
                {
                    AddSNP(Index, Symbol, "M");
                }
                else if (_includeMSNP == false)
                {
                    RemoveSNP(Index, Symbol, "M");
                }
                RaisePropertyChanged(IncludeMSNPPropertyName);
            }
        }

        public const string IncludeNSNPPropertyName = "IncludeNSNP";
        private bool _includeNSNP = false;
        public bool IncludeNSNP
        {
            get
            {
                return _includeNSNP;
            }

            set
            {
                if (_includeNSNP == value)
                {
                    return;
                }

                _includeNSNP = value;

                if (_includeNSNP == true)
                {
                    // Turning N on and off and on again calls AddSNP twice. The second call adds a
                    // fresh entry because RemoveSNP took the first one out of ModificationLists.
                    AddSNP(Index, Symbol, "N");
                }
                else if (_includeNSNP == false)
                {
                    RemoveSNP(Index, Symbol, "N");
                }
                RaisePropertyChanged(IncludeNSNPPropertyName);
            }
        }

        public const string IncludeOSNPPropertyName = "IncludeOSNP";
        private bool _includeOSNP = false;
        public bool IncludeOSNP
        {
            get
            {
                return _includeOSNP;
            }

            set
            {
                if (_includeOSNP == value)
                {
                    return;
                }

                _includeOSNP = value;

                if (_includeOSNP == true)
                {
                    // Same pattern for "O". The Include flag and the Enabled flag for a letter are
                    // independent; changing one never writes the other.
                    AddSNP(Index, Symbol, "O");
                }
                else if (_includeOSNP == false)
                {
                    RemoveSNP(Index, Symbol, "O");
                }
                RaisePropertyChanged(IncludeOSNPPropertyName);
            }
        }

        public const string IncludePSNPPropertyName = "IncludePSNP";
        private bool _includePSNP = false;
        public bool IncludePSNP
        {
            get
            {
                return _includePSNP;
            }

            set
            {
                if (_includePSNP == value)
                {
                    return;
                }

                _includePSNP = value;

                if (_includePSNP == true)
                {
                    AddSNP(Index, Symbol, "P");
                }
                else if (_includePSNP == false)
                {
                    RemoveSNP(Index, Symbol, "P");
                }
                RaisePropertyChanged(IncludePSNPPropertyName);
            }
        }

        public const string IncludeQSNPPropertyName = "IncludeQSNP";
        private bool _includeQSNP = false;
        public bool IncludeQSNP
        {
            get
            {
                return _includeQSNP;
            }

            set
            {
                if (_includeQSNP == value)
                {
                    return;
                }

                _includeQSNP = value;

                if (_includeQSNP == true)
                {
                    // Setting IncludeQSNP from code behaves exactly like a user toggling it: the
                    // SNP lists change before the PropertyChanged notification.
                    AddSNP(Index, Symbol, "Q");
                }
                else if (_includeQSNP == false)
                {
                    RemoveSNP(Index, Symbol, "Q");
                }
                RaisePropertyChanged(IncludeQSNPPropertyName);
            }
        }

        public const string IncludeRSNPPropertyName = "IncludeRSNP";
        private bool _includeRSNP = false;
        public bool IncludeRSNP
        {
            get
            {
                return _includeRSNP;
            }

            set
            {
                if (_includeRSNP == value)
                {
                    return;
                }

                _includeRSNP = value;

                if (_includeRSNP == true)
                {
                    AddSNP(Index, Symbol, "R");
                }
                else if (_includeRSNP == false)
                {
                    RemoveSNP(Index, Symbol, "R");
                }
                RaisePropertyChanged(IncludeRSNPPropertyName);
            }
        }

        public const string IncludeSSNPPropertyName = "IncludeSSNP";
        private bool _includeSSNP = false;
        public bool IncludeSSNP
        {
            get
            {
                return _includeSSNP;
            }

            set
            {
                if (_includeSSNP == value)
                {
                    return;
                }

                _includeSSNP = value;

                if (_includeSSNP == true)
                {
                    // Index is an int and is stored by value into the new entry, so later changes
                    // to this view model's Index leave existing entries untouched.
                    AddSNP(Index, Symbol, "S");
                }
                else if (_includeSSNP == false)
                {
                    RemoveSNP(Index, Symbol, "S");
                }
                RaisePropertyChanged(IncludeSSNPPropertyName);
            }
        }

        public const string IncludeTSNPPropertyName = "IncludeTSNP";
        private bool _includeTSNP = false;
        public bool IncludeTSNP
        {
            get
            {
                return _includeTSNP;
            }

            set
            {
                if (_includeTSNP == value)
                {
                    return;
                }

                _includeTSNP = value;

                if (_includeTSNP == true)
                {
                    AddSNP(Index, Symbol, "T");
                }
                else if (_includeTSNP == false)
                {
                    RemoveSNP(Index, Symbol, "T");
                }
                RaisePropertyChanged(IncludeTSNPPropertyName);
            }
        }

        public const string IncludeUSNPPropertyName = "IncludeUSNP";
        private bool _includeUSNP = false;
        public bool IncludeUSNP
        {
            get
            {
                return _includeUSNP;
            }

            set
            {
                if (_includeUSNP == value)
                {
                    return;
                }

                _includeUSNP = value;

                if (_includeUSNP == true)
                {
                    AddSNP(Index, Symbol, "U");
                }
                else if (_includeUSNP == false)
                {
                    // Turning U off also takes out U entries in SelectedSNPsCollection that
                    // reached it by other means than this residue's setter, because only
                    // NewAminoAcid is compared.
                    RemoveSNP(Index, Symbol, "U");
                }
                RaisePropertyChanged(IncludeUSNPPropertyName);
            }
        }

        public const string IncludeVSNPPropertyName = "IncludeVSNP";
        private bool _includeVSNP = false;
        public bool IncludeVSNP
        {
            get
            {
                return _includeVSNP;
            }

            set
            {
                if (_includeVSNP == value)
                {
                    return;
                }

                _includeVSNP = value;

                if (_includeVSNP == true)
                {
                    AddSNP(Index, Symbol, "V");
                }
                else if (_includeVSNP == false)
                {
                    RemoveSNP(Index, Symbol, "V");
                }
                RaisePropertyChanged(IncludeVSNPPropertyName);
            }
        }

        public const string IncludeWSNPPropertyName = "IncludeWSNP";
        private bool _includeWSNP = false;
        public bool IncludeWSNP
        {
            get
            {
                return _includeWSNP;
            }

            set
            {
                if (_includeWSNP == value)
                {
                    return;
                }

                _includeWSNP = value;

                if (_includeWSNP == true)
                {
                    // Example: with Index 20 and Symbol "R", setting IncludeWSNP true adds {20, R,
                    // W}; if ModificationLists already had {20, R, W}, nothing is added anywhere.
                    AddSNP(Index, Symbol, "W");
                }
                else if (_includeWSNP == false)
                {
                    RemoveSNP(Index, Symbol, "W");
                }
                RaisePropertyChanged(IncludeWSNPPropertyName);
            }
        }

        public const string IncludeYSNPPropertyName = "IncludeYSNP";
        private bool _includeYSNP = false;
        public bool IncludeYSNP
        {
            get
            {
                return _includeYSNP;
            }

            set
            {
                if (_includeYSNP == value)
                {
                    return;
                }

                _includeYSNP = value;

                if (_includeYSNP == true)
                {
                    AddSNP(Index, Symbol, "Y");
                }
                else if (_includeYSNP == false)
                {
                    // Y is the last of the 22 letters with an Include flag. B, J, X and Z have
                    // none, so CheckSNP and DisableSNP reach their default case for them.
                    RemoveSNP(Index, Symbol, "Y");
                }
                RaisePropertyChanged(IncludeYSNPPropertyName);
            }
        }
        public const string SelectedGlycanModificationPropertyName = "SelectedGlycanModification";

        /// <summary>
        /// Single glycan selection, compared by reference; assigning the same object raises
        /// nothing.
        /// </summary>
        private GlycanModification _selectedGlycanModification = null;

        /// <summary>
        /// Gets the SelectedGlycanModification property.
        /// </summary>
        public GlycanModification SelectedGlycanModification
        {
            get
            {
                return _selectedGlycanModification;
            }

            /// <summary>
            /// Sets the SelectedGlycanModification property.
            /// </summary>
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
        /// The <see cref="GlcCount" /> property's name.
        /// </summary>
        public const string GlcCountPropertyName = "GlcCount";

        /// <summary>
        /// Counts start at 0 and the setters do no range checking, so negative or very large values
        /// are stored as given.
        /// </summary>
        private int _glcCount = 0;

        /// <summary>
        /// Sets and gets the GlcCount property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int GlcCount
        {
            get
            {
                return _glcCount;
            }

            set
            {
                if (_glcCount == value)
                {
                    return;
                }

                _glcCount = value;
                RaisePropertyChanged(GlcCountPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="GlcNAcCount" /> property's name.
        /// </summary>
        public const string GlcNAcCountPropertyName = "GlcNAcCount";

        /// <summary>
        /// Independent of the other three counts; changing one does not update or validate the
        /// others.
        /// </summary>
        private int _glcNAcCount = 0;

        /// <summary>
        /// Sets and gets the GlcNAcCount property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int GlcNAcCount
        {
            get
            {
                return _glcNAcCount;
            }

            set
            {
                if (_glcNAcCount == value)
                {
                    return;
                }

                _glcNAcCount = value;
                RaisePropertyChanged(GlcNAcCountPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="HexCount" /> property's name.
        /// </summary>
        public const string HexCountPropertyName = "HexCount";

        /// <summary>
        /// Raises PropertyChanged only when the new int differs, so repeated identical writes are
        /// silent.
        /// </summary>
        private int _hexCount = 0;

        /// <summary>
        /// Sets and gets the HexCount property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int HexCount
        {
            get
            {
                return _hexCount;
            }

            set
            {
                if (_hexCount == value)
                {
                    return;
                }

                _hexCount = value;
                RaisePropertyChanged(HexCountPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ManCount" /> property's name.
        /// </summary>
        public const string ManCountPropertyName = "ManCount";

        /// <summary>
        /// Same plain notifying int as the other glycan counts.
        /// </summary>
        private int _manCount = 0;

        /// <summary>
        /// Sets and gets the ManCount property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int ManCount
        {
            get
            {
                return _manCount;
            }

            set
            {
                if (_manCount == value)
                {
                    return;
                }

                _manCount = value;
                RaisePropertyChanged(ManCountPropertyName);
            }
        }

        public const string GlycanModificationCollectionPropertyName = "GlycanModificationCollection";

        /// <summary>
        /// Public field: writing it directly skips the notification that
        /// GlycanModificationCollection raises.
        /// </summary>
        public ObservableCollection<GlycanModification> _glycanModificationCollection = null;

        /// <summary>
        /// Sets and gets the GlycanModificationCollection property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<GlycanModification> GlycanModificationCollection
        {
            get
            {
                return _glycanModificationCollection;
            }

            set
            {
                // This collection setter returns early on the same reference, so it notifies once
                // per actual replacement.
                if (_glycanModificationCollection == value)
                {
                    return;
                }

                _glycanModificationCollection = value;
                RaisePropertyChanged(GlycanModificationCollectionPropertyName);
            }
        }


        //Start New Custom Modifications
        /// <summary>
        /// The <see cref="NewCustomModificationName" /> property's name.
        /// </summary>
        public const string NewCustomModificationNamePropertyName = "NewCustomModificationName";

        /// <summary>
        /// Draft name for a custom modification, starting null. It is stored as given, with no
        /// trimming or emptiness check here.
        /// </summary>
        private string _newCustomModificationName = null;

        /// <summary>
        /// Sets and gets the NewCustomModificationName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string NewCustomModificationName
        {
            get
            {
                return _newCustomModificationName;
            }

            set
            {
                if (_newCustomModificationName == value)
                {
                    return;
                }

                _newCustomModificationName = value;
                RaisePropertyChanged(NewCustomModificationNamePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="NewCustomModificationMonoMass" /> property's name.
        /// </summary>
        public const string NewCustomModificationMonoMassPropertyName = "NewCustomModificationMonoMass";

        /// <summary>
        /// Nullable equality: null == null is true, so reassigning null raises nothing, while
        /// changing null to 0.0 counts as a change and raises PropertyChanged.
        /// </summary>
        private Nullable<double> _newCustomModificationMonoMass = null;

        /// <summary>
        /// Sets and gets the NewCustomModificationMonoMass property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Nullable<double> NewCustomModificationMonoMass
        {
            get
            {
                return _newCustomModificationMonoMass;
            }

            set
            {
                if (_newCustomModificationMonoMass == value)
                {
                    return;
                }

                _newCustomModificationMonoMass = value;
                RaisePropertyChanged(NewCustomModificationMonoMassPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="NewCustomModificationAveMass" /> property's name.
        /// </summary>
        public const string NewCustomModificationAveMassPropertyName = "NewCustomModificationAveMass";

        /// <summary>
        /// Kept apart from the monoisotopic value; no code here derives either mass from the other
        /// or from the formula.
        /// </summary>
        private Nullable<double> _newCustomModificationAveMass = null;

        /// <summary>
        /// Sets and gets the NewCustomModificationAveMass property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Nullable<double> NewCustomModificationAveMass
        {
            get
            {
                return _newCustomModificationAveMass;
            }

            set
            {
                if (_newCustomModificationAveMass == value)
                {
                    return;
                }

                _newCustomModificationAveMass = value;
                RaisePropertyChanged(NewCustomModificationAveMassPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="NewCustomModificationChemicalFormula" /> property's name.
        /// </summary>
        public const string NewCustomModificationChemicalFormulaPropertyName = "NewCustomModificationChemicalFormula";

        /// <summary>
        /// Stored as raw text; nothing in this class parses or checks it against the mass fields.
        /// </summary>
        private string _newCustomModificationChemicalFormula = null;

        /// <summary>
        /// Sets and gets the NewCustomModificationChemicalFormula property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string NewCustomModificationChemicalFormula
        {
            get
            {
                return _newCustomModificationChemicalFormula;
            }

            set
            {
                if (_newCustomModificationChemicalFormula == value)
                {
                    return;
                }

                _newCustomModificationChemicalFormula = value;
                RaisePropertyChanged(NewCustomModificationChemicalFormulaPropertyName);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns nothing, so a caller cannot tell whether an entry was added or skipped as a
        /// duplicate. The only visible effect is the change in the two lists.
        /// </summary>
        public void AddSNP(int index, string symbol, string newAminoAcid)
        {
            // Lazy creation goes through the property setter, so the first call raises
            // PropertyChanged for SelectedSNPsCollection before any item is added.
            if (SelectedSNPsCollection is null)
            {
                SelectedSNPsCollection = new ObservableCollection<SingleNucleotidePolymorphism>();
            }

            // The duplicate check looks only at the shared ModificationLists, not the local
            // selection, and needs all three fields to match. Example: an existing {5, K, A}
            // blocks AddSNP(5, "K", "A") but not AddSNP(6, "K", "A") or AddSNP(5, "K", "R").
            bool exists = false;
            foreach (SingleNucleotidePolymorphism oldSNP in ModificationLists.SingleNucleotidePolymorphisms)
            {
                // The loop keeps scanning after a match; the outcome depends only on whether any
                // match was seen.
                if (oldSNP.Index == index && oldSNP.OriginalAminoAcid == symbol && oldSNP.NewAminoAcid == newAminoAcid)
                {
                    exists = true;
                }
            }
            // When a duplicate exists, neither list changes, so the local selection does not pick
            // up the entry already held in ModificationLists.
            if (!exists)
            {
                // One object is added to both lists. Later, RemoveSNP can take it out of
                // ModificationLists using the instance it found in the local selection.
                SingleNucleotidePolymorphism ss = new SingleNucleotidePolymorphism { Index = index, OriginalAminoAcid = symbol, NewAminoAcid = newAminoAcid };
                ModificationLists.SingleNucleotidePolymorphisms.Add(ss);
                SelectedSNPsCollection.Add(ss);
            }
        }

        /// <summary>
        /// Rebuilds the local selection without every entry whose NewAminoAcid equals newAminoAcid,
        /// and removes those entries from ModificationLists. The index and symbol arguments are not compared. Example: a selection of
        /// {5 K→A, 5 K→R} with newAminoAcid "A" leaves {5 K→R} in both lists.
        /// </summary>
        public void RemoveSNP(int index, string symbol, string newAminoAcid)
        {
            // Entries are first split into kept and removed, and only then is the collection
            // cleared. Changing SelectedSNPsCollection while enumerating it would throw
            // InvalidOperationException.
            Collection<SingleNucleotidePolymorphism> temp = new Collection<SingleNucleotidePolymorphism>();
            Collection<SingleNucleotidePolymorphism> removed = new Collection<SingleNucleotidePolymorphism>();
            // Throws if SelectedSNPsCollection is null. When reached through an Include setter, an
            // earlier AddSNP has created it unless it was set back to null in between.
            foreach (SingleNucleotidePolymorphism SNP in SelectedSNPsCollection)
            {
                if (SNP.NewAminoAcid != newAminoAcid)
                {
                    temp.Add(SNP);
                }
                else
                {
                    removed.Add(SNP);
                }
            }
            // Clear raises a Reset notification on the ObservableCollection, so bound views redraw
            // from the kept entries.
            SelectedSNPsCollection.Clear();
            SelectedSNPsCollection.AddRange(temp);

            // Only the entries dropped from the local selection are removed from the shared list.
            // Entries that were only in ModificationLists are kept.
            foreach (SingleNucleotidePolymorphism SNP in removed)
            {
                ModificationLists.SingleNucleotidePolymorphisms.Remove(SNP);
            }
        }

        /// <summary>
        /// Maps the one-letter string to its Enabled flag and sets it false. It never touches the
        /// Include flags or the SNP lists, so a substitution already selected for that letter stays
        /// in both lists.
        /// </summary>
        public void DisableSNP(string symbol)
        {
            // Matching is exact and case-sensitive: "a" or "Ala" falls to the default case and
            // changes nothing.
            switch (symbol)
            {
                case "A":
                    EnabledASNP = false;
                    break;
                case "C":
                    EnabledCSNP = false;
                    break;
                case "D":
                    EnabledDSNP = false;
                    break;
                case "E":
                    EnabledESNP = false;
                    break;
                case "F":
                    EnabledFSNP = false;
                    break;
                case "G":
                    EnabledGSNP = false;
                    break;
                case "H":
                    EnabledHSNP = false;
                    break;
                case "I":
                    EnabledISNP = false;
                    break;
                case "K":
                    EnabledKSNP = false;
                    break;
                case "L":
                    EnabledLSNP = false;
                    break;
                case "M":
                    EnabledMSNP = false;
                    break;
                case "N":
                    EnabledNSNP = false;
                    break;
                case "O":
                    EnabledOSNP = false;
                    break;
                case "P":
                    EnabledPSNP = false;
                    break;
                case "Q":
                    EnabledQSNP = false;
                    break;
                case "R":
                    EnabledRSNP = false;
                    break;
                case "S":
                    EnabledSSNP = false;
                    break;
                case "T":
                    EnabledTSNP = false;
                    break;
                case "U":
                    EnabledUSNP = false;
                    break;
                case "V":
                    EnabledVSNP = false;
                    break;
                case "W":
                    EnabledWSNP = false;
                    break;
                case "Y":
                    EnabledYSNP = false;
                    break;
                // Unmatched strings, including null and the letters B, J, X and Z, only write a
                // line to the console; no flag changes and no exception is thrown.
                default:
                    System.Console.WriteLine("Default case");
                    break;
            }
        }

        /// <summary>
        /// Sets the matching Include flag true, which runs AddSNP through the setter. If the flag
        /// is already true, the setter returns early and no second entry is made. Index, Symbol and
        /// ModificationLists must be set before this is called.
        /// </summary>
        public void CheckSNP(string symbol)
        {
            // Example: CheckSNP("R") on a residue with Index 12 and Symbol "K" sets IncludeRSNP,
            // which calls AddSNP(12, "K", "R") and, if ModificationLists has no such entry, adds
            // {12, K, R} to both lists.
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
                // Unmatched strings leave every flag and list unchanged and only write to the
                // console.
                default:
                    System.Console.WriteLine("Default case");
                    break;
            }
        }

        #endregion
    }
}
