/*
 * Holds the state of a start-and-end picker over a residue sequence and highlights the chosen span
 * in green. StartIndexSelected and EndIndexSelected decide which endpoint a newly selected residue
 * moves; index changes, residue selection and SetInitialSelection all lead to
 * SetSeqeunceDisplayInfo, which repaints every residue's BackgroundBrush. The index setters and
 * the SelectedAminoAcid setter call into each other, and the equality checks in those setters end
 * the chain. No residue symbol is checked: an endpoint is shown green with thickness 3 when its
 * mode is switched on, gray with thickness 1 when switched off.
 */
using GalaSoft.MvvmLight;
using TopDown.FragmentMap.ViewModels;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class AddProteoformViewModel : ViewModelBase
    {
        #region SequenceDisplayInfo Property

        /// <summary>
        /// Residues in its Sequence are painted in place; list position i holds the residue at
        /// 1-based position i + 1, hence the "- 1" on every lookup.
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
                // Handler first, notification second, so listeners see the endpoint index and
                // highlight already updated for the new residue.
                HandleSelectionAminoAcidChanged();
                RaisePropertyChanged(SelectedAminoAcidPropertyName);
            }
        }

        #endregion

        #region FirstSelectedAminoAcid Property

        /// <summary>
        /// Set only by the repaint, to the residues at StartIndex and EndIndex.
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
        /// 1-based; both indices start at 0, and the repaint requires EndIndex greater than
        /// StartIndex, so (0, 0) paints nothing.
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
        private bool startIndexSelected;

        #endregion

        #region StartIndexSelectedColor Property

        public const string StartIndexSelectedColorPropertyName = "StartIndexSelectedColor";
        private System.Windows.Media.Brush _startIndexSelectedColor;

        #endregion

        #region StartIndexSelectedColorThickness Property

        public const string StartIndexSelectedColorThicknessPropertyName = "StartIndexSelectedColorThickness";
        /// <summary>
        /// 1 while idle, 3 while the endpoint's mode is on.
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



        public AddProteoformViewModel()
        {
            // Starts with both indices 0 and neither mode on; SequenceDisplayInfo is first read
            // when an index changes while a mode is on or when a non-empty range is repainted.
            InitializeCommands();
        }

        private void InitializeCommands()
        {
        }        

        /// <summary>
        /// Copies the selected residue's IonNumber into the active endpoint without the ordering
        /// check applied to later selections, then repaints. SelectedAminoAcid must be set when a
        /// mode is on; with neither mode on it only redraws the current range.
        /// </summary>
        public void SetInitialSelection()
        {
            if (StartIndexSelected)
                StartIndex = SelectedAminoAcid.IonNumber;
            else if (EndIndexSelected)
                EndIndex = SelectedAminoAcid.IonNumber;            

            // Called even though the index setter already repaints, because that setter returns
            // early when the value is unchanged and would then draw nothing.
            SetSeqeunceDisplayInfo();
        }

        /// <summary>
        /// Accepts a residue only if the range stays non-empty: below EndIndex in start mode, above
        /// StartIndex in end mode. Example: with StartIndex 2 and EndIndex 5, ion 6 in start mode
        /// and ion 1 in end mode are both ignored, yet the repaint below still runs.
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

            if (SequenceDisplayInfo == null || SequenceDisplayInfo.Sequence == null)
                return;

            SetSeqeunceDisplayInfo();
        }

        /// <summary>
        /// Keeps SelectedAminoAcid on the residue at the active endpoint. That assignment re-enters
        /// HandleSelectionAminoAcidChanged, which sets the same index again when IonNumber equals
        /// the 1-based position; the index setter then returns on the equal value, which stops the
        /// loop.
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

        /// <summary>
        /// Clears every residue to transparent, then paints the endpoints green at opacity 0.5 and
        /// the residues strictly between them at 0.1. Example: StartIndex 2 and EndIndex 5 give
        /// list positions 1 and 4 at 0.5 and positions 2 and 3 at 0.1. When EndIndex is not above
        /// StartIndex nothing is touched, so an older highlight stays.
        /// </summary>
        private void SetSeqeunceDisplayInfo()
        {
            if (EndIndex > StartIndex)
            {
                for (int i = 0; i < SequenceDisplayInfo.Sequence.Count; i++)
                    SequenceDisplayInfo.Sequence[i].BackgroundBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

                FirstSelectedAminoAcid = SequenceDisplayInfo.Sequence[StartIndex - 1];
                FirstSelectedAminoAcid.BackgroundBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green) { Opacity = 0.5 };

                SecondSelectedAminoAcid = SequenceDisplayInfo.Sequence[EndIndex - 1];
                SecondSelectedAminoAcid.BackgroundBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green) { Opacity = 0.5 };

                for (int i = StartIndex; i < EndIndex - 1; i++)
                    SequenceDisplayInfo.Sequence[i].BackgroundBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green) { Opacity = 0.1 };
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

                // Stored before the handler runs because the handler and the repaint read
                // StartIndex through the property.
                startIndex = value;
                HandleSelectedIndexChanged();

                RaisePropertyChanged(StartIndexPropertyName);
                // The colour itself is not changed here; the notification only makes bindings
                // re-read it after each move.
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

                endIndex = value;
                // Mirror of StartIndex for the end position.
                HandleSelectedIndexChanged();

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

                if (value)
                {
                    // Turning the mode on leaves SelectedAminoAcid where it is and only
                    // re-announces it, so no selection handler runs and no index moves; unlike the
                    // index setters, this path never reads the sequence.
                    StartIndexSelectedColor = System.Windows.Media.Brushes.Green;
                    StartIndexSelectedColorThickness = 3;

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

                if (value)
                {
                    // Same as for the start: green with thickness 3, and SelectedAminoAcid is only
                    // re-announced.
                    EndIndexSelectedColor = System.Windows.Media.Brushes.Green;
                    EndIndexSelectedColorThickness = 3;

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
