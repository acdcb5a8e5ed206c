/*
 * Holds one bindable setting, MaxIsoformMass, and raises a change notification whenever it is
 * assigned a different value.
 */
using GalaSoft.MvvmLight;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class AdvancedParametersViewModel : ViewModelBase
    {
        #region MaxIsoformMass Property

        public double MaxIsoformMass
        {
            get
            {
                return _maxIsoformMass;
            }

            set
            {
                // Exact double comparison: NaN never equals itself, so assigning NaN notifies
                // every time.
                if (_maxIsoformMass == value)
                {
                    return;
                }

                _maxIsoformMass = value;
                RaisePropertyChanged(MaxIsoformMassPropertyName);
            }
        }

        public const string MaxIsoformMassPropertyName = "MaxIsoformMass";
        private double _maxIsoformMass;

        #endregion




        public AdvancedParametersViewModel()
        {
        }
    }
}
