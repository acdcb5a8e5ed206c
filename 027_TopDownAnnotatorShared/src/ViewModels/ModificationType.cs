/*
 * Groups a named set of AnnotatorModification items into one bindable entry with its own
 * annotation counts and a selected item. Every setter follows the same pattern as
 * AnnotatorModification: skip equal values, store, then raise PropertyChanged with the matching
 * name constant. Replacing the Modifications collection raises a change for the property itself,
 * while adding or removing items is reported by the ObservableCollection's own CollectionChanged
 * event. The counts here are stored separately and are not computed from the items.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TopDown.Annotator.Shared.ViewModels;

public class ModificationType : INotifyPropertyChanged
{
    #region Annotator Modification property

    /// <summary>
    /// The constant's text matches the property's spelling, which bindings rely on.
    /// </summary>
    public const string SelectedIncludedModficationPropertyName = "SelectedIncludedModfication";
    /// <summary>
    /// Holds null until a caller assigns a selection; the null! only silences the nullable warning.
    /// </summary>
    private AnnotatorModification _selectedIncludedModfication = null!;

    public AnnotatorModification SelectedIncludedModfication
    {
        get => _selectedIncludedModfication;
        set
        {
            if (_selectedIncludedModfication == value)
            {
                return;
            }

            _selectedIncludedModfication = value;
            OnPropertyChanged(SelectedIncludedModficationPropertyName);
        }
    }

    #endregion

    #region Name property

    public const string NamePropertyName = "Name";
    private string _name = null!;

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
            {
                return;
            }

            _name = value;
            OnPropertyChanged(NamePropertyName);
        }
    }

    #endregion

    #region Modifications property

    public const string ModificationsPropertyName = "Modifications";
    /// <summary>
    /// Holds null until assigned, so reading Modifications before then gives null.
    /// </summary>
    private ObservableCollection<AnnotatorModification> _modifications = null!;

    public ObservableCollection<AnnotatorModification> Modifications
    {
        get => _modifications;
        set
        {
            if (_modifications == value)
            {
                return;
            }

            _modifications = value;
            OnPropertyChanged(ModificationsPropertyName);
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
            // The hook runs after the notification, so listeners already see the new count when it
            // is called; it is skipped when the value did not change.
            HandleCurrentAnnotationsChanged();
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


    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises nothing when no handler is subscribed; the sender is this entry, not an item of
    /// Modifications.
    /// </summary>
    private void OnPropertyChanged(string name)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    private void HandleCurrentAnnotationsChanged()
    {
    }
}
