/*
 * Wraps a biochemistry Modification as a bindable view-model item that pairs it with one residue
 * symbol, three annotation counts and a monoisotopic mass. Each property setter compares the new
 * value with the stored one, stores it only when it differs and then raises PropertyChanged with
 * that property's name constant, so a bound view refreshes just the changed field. The two
 * constructors differ only in how the residue is chosen.
 */
using System.ComponentModel;
using System.Linq;
using TopDown.Biochemistry;

namespace TopDown.Annotator.Shared.ViewModels;

public class AnnotatorModification : INotifyPropertyChanged
{
    /// <summary>
    /// Takes the residue from the modification itself: First() picks the earliest allowed symbol
    /// and throws InvalidOperationException when the modification allows none. The assignments go
    /// through the setters, but nothing can have subscribed yet, so no events fire here.
    /// </summary>
    public AnnotatorModification(Modification modification, int possibleAnnotations, int originalAnnotations, int currentAnnotations)
    {
        Modification = modification;
        ResidueSymbol = modification.AllowedResidueSymbols.First();
        PossibleAnnotations = possibleAnnotations;
        OriginalAnnotations = originalAnnotations;
        CurrentAnnotations = currentAnnotations;
    }

    /// <summary>
    /// Uses the caller's residue as given; it is not checked against the modification's allowed
    /// symbols.
    /// </summary>
    public AnnotatorModification(Modification modification, char residue, int possibleAnnotations, int originalAnnotations, int currentAnnotations)
    {
        Modification = modification;
        ResidueSymbol = residue;
        PossibleAnnotations = possibleAnnotations;
        OriginalAnnotations = originalAnnotations;
        CurrentAnnotations = currentAnnotations;
    }


    #region Modification property

    /// <summary>
    /// Passed as the event's property name, so it must match the property name exactly for bindings
    /// to react.
    /// </summary>
    public const string ModificationPropertyName = "Modification";
    private Modification _modification = null!;

    public Modification Modification
    {
        get => _modification;
        set
        {
            // Setting the same value again returns early, so handlers see only real changes.
            if (_modification == value)
            {
                return;
            }

            _modification = value;
            OnPropertyChanged(ModificationPropertyName);
        }
    }

    #endregion

    #region ResidueSymbol property

    public const string ResidueSymbolPropertyName = "ResidueSymbol";
    private char _residueSymbol;

    public char ResidueSymbol
    {
        get => _residueSymbol;
        set
        {
            if (_residueSymbol == value)
            {
                return;
            }

            _residueSymbol = value;
            OnPropertyChanged(ResidueSymbolPropertyName);
        }
    }

    #endregion

    #region CurrentAnnotations property

    public const string CurrentAnnotationsPropertyName = "CurrentAnnotations";
    private int _currentAnnotations = 0;

    public int CurrentAnnotations
    {
        get => _currentAnnotations;
        set
        {
            if (_currentAnnotations == value)
            {
                return;
            }

            _currentAnnotations = value;
            OnPropertyChanged(CurrentAnnotationsPropertyName);
        }
    }

    #endregion

    #region OriginalAnnotations property

    public const string OriginalAnnotationsPropertyName = "OriginalAnnotations";
    private int _originalAnnotations = 0;

    public int OriginalAnnotations
    {
        get => _originalAnnotations;
        set
        {
            if (_originalAnnotations == value)
            {
                return;
            }

            _originalAnnotations = value;
            OnPropertyChanged(OriginalAnnotationsPropertyName);
        }
    }

    #endregion

    #region PossibleAnnotations property

    public const string PossibleAnnotationsPropertyName = "PossibleAnnotations";
    private int _possibleAnnotations = 0;

    public int PossibleAnnotations
    {
        get => _possibleAnnotations;
        set
        {
            if (_possibleAnnotations == value)
            {
                return;
            }

            _possibleAnnotations = value;
            OnPropertyChanged(PossibleAnnotationsPropertyName);
        }
    }

    #endregion

    #region MonoisotopicMass property

    public const string MonoisotopicMassPropertyName = "MonoisotopicMass";
    /// <summary>
    /// Neither constructor sets this, so it stays 0 until assigned.
    /// </summary>
    private double _monoisotopicMass = 0;

    public double MonoisotopicMass
    {
        get => _monoisotopicMass;
        set
        {
            // Exact double comparison: a value that differs only by rounding still raises an
            // event, and NaN never equals itself, so assigning NaN raises one every time.
            if (_monoisotopicMass == value)
            {
                return;
            }

            _monoisotopicMass = value;
            OnPropertyChanged(MonoisotopicMassPropertyName);
        }
    }

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises nothing when no handler is subscribed.
    /// </summary>
    private void OnPropertyChanged(string name)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
