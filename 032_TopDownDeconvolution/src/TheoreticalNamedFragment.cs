/*
 * Describes one named occurrence of a fragment formula: a half-open residue range between two
 * cleavage-site indices, an optional ion type, and a reference to the shared
 * TheoreticalChemicalFragment whose formula it reports. Length, terminal status, display name and
 * overlap tests are all derived from these values.
 */
using TopDown.Chemistry;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class TheoreticalNamedFragment : NotifyPropertyChangedBase
    {
        public TheoreticalNamedFragment(TheoreticalChemicalFragment chemicalFragment)
        {
            // The owning fragment is set once here, since its setter is private.
            TheoreticalChemicalFragment = chemicalFragment;
        }

        public const string TheoreticalChemicalFragmentPropertyName = "TheoreticalChemicalFragment";

        private TheoreticalChemicalFragment _theoreticalChemicalFragment;

        public TheoreticalChemicalFragment TheoreticalChemicalFragment
        {
            get
            {
                return _theoreticalChemicalFragment;
            }
            private set
            {
                if (_theoreticalChemicalFragment == value)
                    return;

                _theoreticalChemicalFragment = value;
                RaisePropertyChanged(TheoreticalChemicalFragmentPropertyName);
            }
        }

        public const string IonTypePropertyName = "IonType";

        private IonType _ionType;

        public IonType IonType
        {
            get
            {
                return _ionType;
            }
            set
            {
                if (Equals(_ionType, value))
                    return;

                _ionType = value;
                RaisePropertyChanged(IonTypePropertyName);
            }
        }

        /// <summary>
        /// Indices are half-open cleavage sites, so indices 3 and 7 give 4 residues, 3 through 6.
        /// </summary>
        public int Length
        {
            get { return CTerminalCleavageSiteIndex - NTerminalCleavageSiteIndex; }
        }

        /// <summary>
        /// Terminal status rests only on an ion type being set. The fragmentation code assigns one
        /// to shifted terminal ions and none to internal ones.
        /// </summary>
        public bool IsTerminalFragment
        {
            get
            {
                return IonType != null;
            }
        }

        public const string NTerminalCleavageSiteIndexPropertyName = "NTerminalCleavageSiteIndex";

        private int _nTerminalCleavageSiteIndex;

        public int NTerminalCleavageSiteIndex
        {
            get
            {
                return _nTerminalCleavageSiteIndex;
            }
            set
            {
                if (_nTerminalCleavageSiteIndex == value)
                    return;

                _nTerminalCleavageSiteIndex = value;
                RaisePropertyChanged(NTerminalCleavageSiteIndexPropertyName);
            }
        }

        public const string CTerminalCleavageSiteIndexPropertyName = "CTerminalCleavageSiteIndex";

        private int _cTerminalCleavageSiteIndex;

        public int CTerminalCleavageSiteIndex
        {
            get
            {
                return _cTerminalCleavageSiteIndex;
            }
            set
            {
                if (_cTerminalCleavageSiteIndex == value)
                    return;

                _cTerminalCleavageSiteIndex = value;
                RaisePropertyChanged(CTerminalCleavageSiteIndexPropertyName);
            }
        }

        public string Name
        {
            get
            {
                // A terminal name is the ion type's ShortName followed by Length; otherwise
                // indices 3 and 7 give "I3-7".
                if (IsTerminalFragment)
                    return string.Format("{0}{1}", IonType.ShortName, Length);
                if (NTerminalCleavageSiteIndex != 0 || CTerminalCleavageSiteIndex != 0)
                    return string.Format("I{0}-{1}", NTerminalCleavageSiteIndex, CTerminalCleavageSiteIndex);

                // With no ion type and both indices still zero, the name falls back to CustomName,
                // which may be null.
                return CustomName;
            }
        }

        public string CustomName { get; set; }

        public IChemicalFormula ChemicalFormula
        {
            get
            {
                return _theoreticalChemicalFragment.ChemicalFormula;
            }
        }

        /// <summary>
        /// Half-open ranges overlap when each starts before the other ends: 2-5 and 4-8 overlap,
        /// while 2-5 and 5-8 share no residue because 5 &gt; 5 fails.
        /// </summary>
        public bool Overlaps(TheoreticalNamedFragment ion)
        {
            return NTerminalCleavageSiteIndex < ion.CTerminalCleavageSiteIndex
                   && CTerminalCleavageSiteIndex > ion.NTerminalCleavageSiteIndex;
        }

        public override string ToString()
        {
            // NamedFragmentsNames on the owning fragment relies on this to list the names.
            return Name;
        }
    }
}
