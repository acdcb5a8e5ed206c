/*
 * Holds the state of a range picker over a residue sequence: a start and an end position, kept as
 * 1-based numbers, are chosen by switching on StartIndexSelected or EndIndexSelected and then
 * selecting a residue, or by setting the indices directly. Index changes, residue selection and
 * feature changes all lead to SetSeqeunceDisplayInfo, which repaints every residue's
 * BackgroundBrush. For the "Disulfide Bond" feature both endpoints are tested for residue symbol
 * 'C': the range is red when either fails and green otherwise. The index setters and the residue
 * setter call into each other, and their equality checks end that chain.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class AddEditRangeModificationNewViewModel : ViewModelBase
    {
        #region RangeFeatures Property

        /// <summary>
        /// Candidate feature names for the view. Only the exact string "Disulfide Bond" changes
        /// behaviour; any other selected name colours the range green without looking at residues.
        /// </summary>
        private ObservableCollection<string> rangeFeatures;
        public const string RangeFeaturesPropertyName = "RangeFeatures";

        public ObservableCollection<string> RangeFeatures
        {
            get { return rangeFeatures; }
            set
            {
                if (rangeFeatures == value)
                { return; }

                rangeFeatures = value;
                RaisePropertyChanged(RangeFeaturesPropertyName);
            }
        }

        #endregion

        #region SelectedRangeFeature Property

        public const string SelectedRangeFeaturePropertyName = "SelectedRangeFeature";
        private string selectedRangeFeature;

        public string SelectedRangeFeature
        {
            get
            {
                return selectedRangeFeature;
            }

            set
            {
                if (selectedRangeFeature == value)
                {
                    return;
                }

                selectedRangeFeature = value;
                // The new name is stored before HandleSelectedRangeFeatureChanged runs, so the
                // repaint already uses it; switching to "Disulfide Bond" can turn a green range
                // red at once when an endpoint is not 'C'.
                HandleSelectedRangeFeatureChanged();

                RaisePropertyChanged(SelectedRangeFeaturePropertyName);
            }
        }

        #endregion

        #region SequenceDisplayInfo Property

        /// <summary>
        /// Its Sequence is painted in place through each residue's BackgroundBrush; list position i
        /// holds the residue at 1-based position i + 1, so every lookup below subtracts 1 from an
        /// index.
        /// </summary>
        private TopDown.FragmentMap.ViewModels.SequenceDisplayInfo sequenceDisplayInfo;
        public const string SequenceDisplayInfoPropertyName = "SequenceDisplayInfo";

        public TopDown.FragmentMap.ViewModels.SequenceDisplayInfo SequenceDisplayInfo
        {
            get { return sequenceDisplayInfo; }
            set
            {
                if (sequenceDisplayInfo == value)
                { return; }

                sequenceDisplayInfo = value;
                RaisePropertyChanged(SequenceDisplayInfoPropertyName);
            }
        }

        #endregion

        #region SelectedAminoAcid Property

        private TopDown.FragmentMap.ViewModels.SequenceDisplayAminoAcidInfo _selectedAminoAcid;
        public const string SelectedAminoAcidPropertyName = "SelectedAminoAcid";

        public TopDown.FragmentMap.ViewModels.SequenceDisplayAminoAcidInfo SelectedAminoAcid
        {
            get { return _selectedAminoAcid; }
            set
            {
                if (_selectedAminoAcid == value)
                { return; }

                _selectedAminoAcid = value;
                // The handler runs before the notification, so by the time listeners hear of the
                // new residue the endpoint index and the highlight have already been updated from
                // it.
                HandleSelectionAminoAcidChanged();
                RaisePropertyChanged(SelectedAminoAcidPropertyName);
            }
        }

        #endregion

        #region FirstSelectedAminoAcid Property

        /// <summary>
        /// Assigned by the repaint to the residues at StartIndex and EndIndex; setting either from
        /// outside only swaps the reference and paints nothing.
        /// </summary>
        private TopDown.FragmentMap.ViewModels.SequenceDisplayAminoAcidInfo _firstSelectedAminoAcid;
        public const string FirstSelectedAminoAcidPropertyName = "FirstSelectedAminoAcid";

        public TopDown.FragmentMap.ViewModels.SequenceDisplayAminoAcidInfo FirstSelectedAminoAcid
        {
            get { return _firstSelectedAminoAcid; }
            set
            {
                if (_firstSelectedAminoAcid == value)
                { return; }

                _firstSelectedAminoAcid = value;
                RaisePropertyChanged(FirstSelectedAminoAcidPropertyName);
            }
        }

        #endregion

        #region SecondSelectedAminoAcid Property

        private TopDown.FragmentMap.ViewModels.SequenceDisplayAminoAcidInfo _secondSelectedAminoAcid;
        public const string SecondSelectedAminoAcidPropertyName = "SecondSelectedAminoAcid";

        public TopDown.FragmentMap.ViewModels.SequenceDisplayAminoAcidInfo SecondSelectedAminoAcid
        {
            get { return _secondSelectedAminoAcid; }
            set
            {
                if (_secondSelectedAminoAcid == value)
                { return; }

                _secondSelectedAminoAcid = value;
                RaisePropertyChanged(SecondSelectedAminoAcidPropertyName);
            }
        }

        #endregion



        #region StartIndex Property

        /// <summary>
        /// 1-based range start. Both indices start at 0, and since the repaint needs EndIndex
        /// greater than StartIndex, the untouched pair (0, 0) paints nothing.
        /// </summary>
        public const string StartIndexPropertyName = "StartIndex";
        private int startIndex;

        #endregion

        #region EndIndex Property

        public const string EndIndexPropertyName = "EndIndex";
        private int endIndex;

        #endregion

        #region StartIndexSelected Property

        public const string StartIndexSelectedPropertyName = "StartIndexSelected";
        /// <summary>
        /// Mode flags deciding which endpoint a selected residue moves; wherever both are read, the
        /// start flag is tested first and wins.
        /// </summary>
        private bool startIndexSelected;

        #endregion

        #region StartIndexSelectedColor Property

        public const string StartIndexSelectedColorPropertyName = "StartIndexSelectedColor";
        private System.Windows.Media.Brush _startIndexSelectedColor;

        #endregion

        #region StartIndexSelectedColorThickness Property

        public const string StartIndexSelectedColorThicknessPropertyName = "StartIndexSelectedColorThickness";
        /// <summary>
        /// Stays 1 while the endpoint is idle (gray) and becomes 3 while it is being edited (red or
        /// green); the setters below use only these two values.
        /// </summary>
        private int _startIndexSelectedColorThickness = 1;

        #endregion


        #region EndIndexSelected Property

        public const string EndIndexSelectedPropertyName = "EndIndexSelected";
        private bool endIndexSelected;

        #endregion

        #region EndIndexSelectedColor Property

        public const string EndIndexSelectedColorPropertyName = "EndIndexSelectedColor";
        private System.Windows.Media.Brush _endIndexSelectedColor;

        #endregion

        #region EndIndexSelectedColorThickness Property

        public const string EndIndexSelectedColorThicknessPropertyName = "EndIndexSelectedColorThickness";
        private int _endIndexSelectedColorThickness = 1;

        #endregion



        public AddEditRangeModificationNewViewModel()
        {
            InitializeCommands();
            // Setting the default feature triggers a repaint, but with both indices still 0 the
            // EndIndex > StartIndex test fails, so the not-yet-assigned SequenceDisplayInfo is
            // never read here.
            SelectedRangeFeature = "Disulfide Bond";
        }

        private void InitializeCommands()
        {
        }

        /// <summary>
        /// Copies the selected residue's IonNumber straight into the active endpoint, skipping the
        /// ordering check applied to later selections, then repaints. SelectedAminoAcid must be set
        /// when either mode is on, and SequenceDisplayInfo whenever the range is non-empty.
        /// </summary>
        public void SetInitialSelection()
        {
            if (StartIndexSelected)
                StartIndex = SelectedAminoAcid.IonNumber;
            else if (EndIndexSelected)
                EndIndex = SelectedAminoAcid.IonNumber;

            // The index setter returns early on an equal value, so this repaint makes sure the
            // highlight is drawn even when the index did not change. It matches
            // SetSeqeunceDisplayInfo apart from the extra move of SelectedAminoAcid below.
            if (EndIndex > StartIndex)
            {
                for (int i = 0; i < SequenceDisplayInfo.Sequence.Count; i++)
                    SequenceDisplayInfo.Sequence[i].BackgroundBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

                var color = SelectedRangeFeature == "Disulfide Bond" ?
                             SequenceDisplayInfo.Sequence[StartIndex - 1].Residue.Symbol == 'C' && SequenceDisplayInfo.Sequence[EndIndex - 1].Residue.Symbol == 'C' ?
                            System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Red :
                            System.Windows.Media.Colors.Green;                

                FirstSelectedAminoAcid = SequenceDisplayInfo.Sequence[StartIndex - 1];
                FirstSelectedAminoAcid.BackgroundBrush = new System.Windows.Media.SolidColorBrush(color) { Opacity = 0.5 };

                SecondSelectedAminoAcid = SequenceDisplayInfo.Sequence[EndIndex - 1];
                SecondSelectedAminoAcid.BackgroundBrush = new System.Windows.Media.SolidColorBrush(color) { Opacity = 0.5 };

                // Moves the selection to the range start, which re-enters
                // HandleSelectionAminoAcidChanged; when IonNumber equals the 1-based position,
                // start mode writes the same value back to StartIndex and the equality check stops
                // it, while end mode finds it not above StartIndex and leaves EndIndex alone.
                SelectedAminoAcid = FirstSelectedAminoAcid;

                for (int i = StartIndex; i < EndIndex - 1; i++)
                    SequenceDisplayInfo.Sequence[i].BackgroundBrush = new System.Windows.Media.SolidColorBrush(color) { Opacity = 0.1 };
            }
        }

        /// <summary>
        /// Moves the active endpoint only if the range stays non-empty: in start mode the IonNumber
        /// must be below EndIndex, in end mode above StartIndex. Example: with StartIndex 3 and
        /// EndIndex 7, picking ion 9 in start mode leaves StartIndex at 3, but the repaint below
        /// still runs.
        /// </summary>
        private void HandleSelectionAminoAcidChanged()
        {
            if (StartIndexSelected)
            {
                if (SelectedAminoAcid.IonNumber < EndIndex)
                    StartIndex = SelectedAminoAcid.IonNumber;
            }
            else if (EndIndexSelected)
            {
                if (SelectedAminoAcid.IonNumber > StartIndex)
                    EndIndex = SelectedAminoAcid.IonNumber;
            }
                        
            // Without a sequence there is nothing to repaint, so the handler stops after any index
            // update.
            if (SequenceDisplayInfo == null || SequenceDisplayInfo.Sequence == null)
                return;

            SetSeqeunceDisplayInfo();
        }

        /// <summary>
        /// Keeps SelectedAminoAcid on the residue of the active endpoint after an index change.
        /// That assignment calls back into HandleSelectionAminoAcidChanged, which sets the index
        /// again; when the residue's IonNumber equals its 1-based position the index setter sees an
        /// equal value and returns, which stops the two handlers from looping.
        /// </summary>
        private void HandleSelectedIndexChanged()
        {
            if (StartIndexSelected)
            {
                SelectedAminoAcid = sequenceDisplayInfo.Sequence[StartIndex - 1];
            }
            else if (EndIndexSelected)
            {
                SelectedAminoAcid = sequenceDisplayInfo.Sequence[EndIndex - 1];
            }

            if (SequenceDisplayInfo == null || SequenceDisplayInfo.Sequence == null)
                return;

            SetSeqeunceDisplayInfo();
        }

        private void HandleSelectedRangeFeatureChanged()
        {
            SetSeqeunceDisplayInfo();
        }

        /// <summary>
        /// Repaints the whole sequence from scratch: all residues go transparent, the endpoints get
        /// the range colour at opacity 0.5 and are stored as FirstSelectedAminoAcid and
        /// SecondSelectedAminoAcid, and the residues between them get it at 0.1. When EndIndex is
        /// not above StartIndex nothing is touched, so an earlier highlight stays on screen.
        /// </summary>
        private void SetSeqeunceDisplayInfo()
        {
            if (EndIndex > StartIndex)
            {
                for (int i = 0; i < SequenceDisplayInfo.Sequence.Count; i++)
                    SequenceDisplayInfo.Sequence[i].BackgroundBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

                // Example: "Disulfide Bond" with StartIndex 3 and EndIndex 7 checks list positions
                // 2 and 6; both 'C' gives green, any other symbol at either gives red.
                var color = SelectedRangeFeature == "Disulfide Bond" ?
                            SequenceDisplayInfo.Sequence[StartIndex - 1].Residue.Symbol == 'C' && SequenceDisplayInfo.Sequence[EndIndex - 1].Residue.Symbol == 'C' ?
                            System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Red :
                            System.Windows.Media.Colors.Green;

                FirstSelectedAminoAcid = SequenceDisplayInfo.Sequence[StartIndex - 1];
                FirstSelectedAminoAcid.BackgroundBrush = new System.Windows.Media.SolidColorBrush(color) { Opacity = 0.5 };

                SecondSelectedAminoAcid = SequenceDisplayInfo.Sequence[EndIndex - 1];
                SecondSelectedAminoAcid.BackgroundBrush = new System.Windows.Media.SolidColorBrush(color) { Opacity = 0.5 };

                // Covers only the inner residues: for 3 to 7 the loop runs over list positions 3,
                // 4 and 5, which are residues 4 to 6, so the 0.5 endpoints keep their stronger
                // tint. For adjacent endpoints such as 4 and 5 the loop runs zero times.
                for (int i = StartIndex; i < EndIndex - 1; i++)
                    SequenceDisplayInfo.Sequence[i].BackgroundBrush = new System.Windows.Media.SolidColorBrush(color) { Opacity = 0.1 };
            }
        }

        public int StartIndex
        {
            get
            {
                return startIndex;
            }

            set
            {
                if (startIndex == value)
                {
                    return;
                }

                // The value is stored first because HandleSelectedIndexChanged and the repaint
                // read StartIndex through the property.
                startIndex = value;
                HandleSelectedIndexChanged();

                if (StartIndexSelected)
                {
                    // Checks only the start residue, so the start colour can be green while the
                    // range fill is red because the end residue is not 'C'. Reading the residue
                    // here needs SequenceDisplayInfo set and StartIndex at least 1.
                    if (SelectedRangeFeature == "Disulfide Bond" && SequenceDisplayInfo.Sequence[StartIndex - 1].Residue.Symbol != 'C')
                    {
                        StartIndexSelectedColor = System.Windows.Media.Brushes.Red;
                        StartIndexSelectedColorThickness = 3;
                    }
                    else
                    {
                        StartIndexSelectedColor = System.Windows.Media.Brushes.Green;
                        StartIndexSelectedColorThickness = 3;
                    }
                }
                else
                {
                    // Outside start mode any index move resets the start colour to gray, thickness
                    // 1.
                    StartIndexSelectedColor = System.Windows.Media.Brushes.Gray;
                    StartIndexSelectedColorThickness = 1;
                }

                RaisePropertyChanged(StartIndexPropertyName);
                // StartIndexSelectedColor's setter already notifies when the brush changes; this
                // extra raise makes bindings re-read it even when the same brush is kept.
                RaisePropertyChanged(StartIndexSelectedColorPropertyName);
            }
        }

        public int EndIndex
        {
            get
            {
                return endIndex;
            }

            set
            {
                if (endIndex == value)
                {
                    return;
                }

                // Mirror of StartIndex for the end position: stored first, then SelectedAminoAcid
                // and the highlight follow, and the colour reflects whether the residue at list
                // position EndIndex - 1 is 'C' for "Disulfide Bond".
                endIndex = value;
                HandleSelectedIndexChanged();

                if (EndIndexSelected)
                {
                    if (SelectedRangeFeature == "Disulfide Bond" && SequenceDisplayInfo.Sequence[EndIndex - 1].Residue.Symbol != 'C')
                    {
                        EndIndexSelectedColor = System.Windows.Media.Brushes.Red;
                        EndIndexSelectedColorThickness = 3;
                    }
                    else
                    {
                        EndIndexSelectedColor = System.Windows.Media.Brushes.Green;
                        EndIndexSelectedColorThickness = 3;
                    }

                    
                }
                else
                {
                    EndIndexSelectedColor = System.Windows.Media.Brushes.Gray;
                    EndIndexSelectedColorThickness = 1;
                }

                RaisePropertyChanged(EndIndexPropertyName);
                RaisePropertyChanged(EndIndexSelectedColorPropertyName);
            }
        }

        public bool StartIndexSelected
        {
            get
            {
                return startIndexSelected;
            }

            set
            {
                if (startIndexSelected == value)
                {
                    return;
                }

                // Colours are set and SelectedAminoAcid is moved before the flag is stored, so the
                // SelectedAminoAcid handler still sees the previous mode and this assignment does
                // not move StartIndex. Switching on needs SequenceDisplayInfo and a StartIndex of
                // at least 1, since the residue at StartIndex - 1 is read.
                if (value)
                {
                    if (SelectedRangeFeature == "Disulfide Bond" && SequenceDisplayInfo.Sequence[StartIndex - 1].Residue.Symbol != 'C')
                    {
                        StartIndexSelectedColor = System.Windows.Media.Brushes.Red;
                        StartIndexSelectedColorThickness = 3;
                    }
                    else
                    {
                        StartIndexSelectedColor = System.Windows.Media.Brushes.Green;
                        StartIndexSelectedColorThickness = 3;
                    }

                    SelectedAminoAcid = sequenceDisplayInfo.Sequence[StartIndex - 1]; // Set selected amino acid when in range edit mode
                    // Raised again because the SelectedAminoAcid setter stays silent when the
                    // residue was already selected, so listeners still refresh on entering the
                    // mode.
                    RaisePropertyChanged(SelectedAminoAcidPropertyName);
                }
                else
                {
                    StartIndexSelectedColor = System.Windows.Media.Brushes.Gray;
                    StartIndexSelectedColorThickness = 1;
                }
                
                startIndexSelected = value;
                RaisePropertyChanged(StartIndexSelectedColorPropertyName);
            }
        }

        public System.Windows.Media.Brush StartIndexSelectedColor
        {
            get { return _startIndexSelectedColor; }
            set
            {
                if (_startIndexSelectedColor == value)
                { return; }

                _startIndexSelectedColor = value;
                RaisePropertyChanged(StartIndexSelectedColorPropertyName);
            }
        }

        public int StartIndexSelectedColorThickness
        {
            get
            {
                return _startIndexSelectedColorThickness;
            }
            set
            {
                if (_startIndexSelectedColorThickness == value)
                    return;

                        _startIndexSelectedColorThickness = value;
                RaisePropertyChanged(StartIndexSelectedColorThicknessPropertyName);
            }
        }

        public bool EndIndexSelected
        {
            get
            {
                return endIndexSelected;
            }

            set
            {
                if (endIndexSelected == value)
                {
                    return;
                }

                // Same order as StartIndexSelected: colour and selection first, flag last, checked
                // against the residue at list position EndIndex - 1.
                if (value) // EndIndexSelected
                {
                    if (SelectedRangeFeature == "Disulfide Bond" && SequenceDisplayInfo.Sequence[EndIndex - 1].Residue.Symbol != 'C')
                    {
                        EndIndexSelectedColor = System.Windows.Media.Brushes.Red;
                        EndIndexSelectedColorThickness = 3;
                    }
                    else
                    {
                        EndIndexSelectedColor = System.Windows.Media.Brushes.Green;
                        EndIndexSelectedColorThickness = 3;
                    }

                    SelectedAminoAcid = sequenceDisplayInfo.Sequence[EndIndex - 1]; // Set selected amino acid when in range edit mode
                    RaisePropertyChanged(SelectedAminoAcidPropertyName);
                }
                else
                {
                    EndIndexSelectedColor = System.Windows.Media.Brushes.Gray;
                    EndIndexSelectedColorThickness = 1;
                }

                endIndexSelected = value;
                RaisePropertyChanged(EndIndexSelectedColorPropertyName);                
            }
        }

        public System.Windows.Media.Brush EndIndexSelectedColor
        {
            get { return _endIndexSelectedColor; }
            set
            {
                if (_endIndexSelectedColor == value)
                { return; }

                _endIndexSelectedColor = value;
                RaisePropertyChanged(EndIndexSelectedColorPropertyName);
            }
        }

        public int EndIndexSelectedColorThickness
        {
            get
            {               
                return _endIndexSelectedColorThickness;
            }
            set
            {
                if (_endIndexSelectedColorThickness == value)
                    return;

                _endIndexSelectedColorThickness = value;
                RaisePropertyChanged(EndIndexSelectedColorThicknessPropertyName);
            }
        }
    }
}
