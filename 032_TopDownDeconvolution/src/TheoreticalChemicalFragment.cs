/*
 * Groups one chemical formula with the named fragments that share it, so different positions or
 * ion types that give the same formula map to one entry. Both properties raise change
 * notifications through the base class when they are replaced.
 */
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.Chemistry;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class TheoreticalChemicalFragment : NotifyPropertyChangedBase
    {
        public const string ChemicalFormulaPropertyName = "ChemicalFormula";

        private IChemicalFormula _chemicalFormula;

        public IChemicalFormula ChemicalFormula
        {
            get
            {
                return _chemicalFormula;
            }
            set
            {
                // object.Equals defers to the formula's own equality, so assigning an equal
                // formula raises no notification.
                if (Equals(_chemicalFormula, value))
                    return;

                _chemicalFormula = value;
                RaisePropertyChanged(ChemicalFormulaPropertyName);
            }
        }

        public double GetMass(MassType massType)
        {
            return ChemicalFormula.GetMass(massType);
        }

        public const string NamedFragmentsPropertyName = "NamedFragments";

        private ObservableCollection<TheoreticalNamedFragment> _namedFragments;

        public ObservableCollection<TheoreticalNamedFragment> NamedFragments
        {
            get
            {
                return _namedFragments;
            }
            set
            {
                // Only a different collection instance raises a notification here; adds and
                // removes inside the collection are reported by the collection itself.
                if (_namedFragments == value)
                    return;

                _namedFragments = value;
                RaisePropertyChanged(NamedFragmentsPropertyName);
            }
        }

        public TheoreticalChemicalFragment(IChemicalFormula chemicalFormula)
        {
            ChemicalFormula = chemicalFormula;
            NamedFragments = new ObservableCollection<TheoreticalNamedFragment>();
        }

        /// <summary>
        /// Each entry is joined through its ToString, which returns its Name, giving text such as
        /// "I3-7, I5-9".
        /// </summary>
        public string NamedFragmentsNames
        {
            get { return string.Join(", ", NamedFragments); }
        }
    }
}
