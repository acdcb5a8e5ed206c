/*
 * Holds three advanced settings for data binding: a maximum isoform mass, a maximum isoform
 * expansion mass and whether to include the N-terminal methionine. Each setter returns early when
 * the value is unchanged. Otherwise it stores the value and raises PropertyChanged with the
 * matching public name constant, so bound views can refresh. The constants let callers refer to
 * the property names without writing string literals.
 */
#region Namespaces

using GalaSoft.MvvmLight;
using TopDown;
using TopDown.Biochemistry;

#endregion

namespace ProSightAnnotator.Core.ViewModels;

public class AdvancedParametersViewModel : ViewModelBase
{
    #region Properties and Backing Fields

    public const string MaxIsoformMassPropertyName = "MaxIsoformMass";
    private double _maxIsoformMass;

    public const string MaxIsoformExpansionMassPropertyName = "MaxIsoformExpansionMass";
    private double _maxIsoformExpansionMass;

    public const string IncludeNTermMethioninePropertyName = "IncludeNTermMethionine";
    private bool _includeNTermMethionine;

    public double MaxIsoformMass
    {
        get
        {
            return _maxIsoformMass;
        }

        set
        {
            // The comparison uses exact equality, so assigning a value identical to the current
            // one raises no notification.
            if (_maxIsoformMass == value)
            {
                return;
            }

            _maxIsoformMass = value;
            RaisePropertyChanged(MaxIsoformMassPropertyName);
        }
    }



    public double MaxIsoformExpansionMass
    {
        get
        {
            return _maxIsoformExpansionMass;
        }

        set
        {
            if (_maxIsoformExpansionMass == value)
            {
                return;
            }

            _maxIsoformExpansionMass = value;
            RaisePropertyChanged(MaxIsoformExpansionMassPropertyName);
        }
    }

    public bool IncludeNTermMethionine
    {
        get
        {
            return _includeNTermMethionine;
        }

        set
        {
            if (_includeNTermMethionine == value)
            {
                return;
            }

            _includeNTermMethionine = value;
            RaisePropertyChanged(IncludeNTermMethioninePropertyName);
        }
    }

    #endregion
}
