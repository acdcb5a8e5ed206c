/*
 * Backs an add/edit dialog for a protein's accession, description and sequence, each exposed as a
 * required, change-notifying property. The validation rules are declared as data annotation
 * attributes on the properties. The constructor that takes arguments seeds the backing fields
 * directly, so no PropertyChanged event fires for the initial values.
 */
using GalaSoft.MvvmLight;
using System.ComponentModel.DataAnnotations;
using TopDown.Windows;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class AddEditDialogViewModel : ValidatableViewModel
    {
        #region Accession
        public const string AccessionPropertyName = "Accession";
        private string _accession = default;
        /// <summary>
        /// Required rejects null, empty and whitespace-only strings by default.
        /// </summary>
        [Required]
        public string Accession
        {
            get
            {
                return _accession;
            }

            set
            {
                if (_accession == value)
                {
                    return;
                }

                _accession = value;
                RaisePropertyChanged(AccessionPropertyName);
            }
        }
        #endregion
        #region Description
        public const string DescriptionPropertyName = "Description";
        private string _description = default;
        [Required]
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(DescriptionPropertyName);
            }
        }
        #endregion
        #region Sequence
        public const string SequencePropertyName = "Sequence";
        private string _sequence = default;
        /// <summary>
        /// The pattern accepts only the 20 standard one-letter amino acid codes, in either case,
        /// plus whitespace. RegularExpressionAttribute requires the match to span the whole string,
        /// so MKTA and mk ta pass while MKXB fails on X and B. An empty string passes the pattern
        /// but fails Required.
        /// </summary>
        [Required]
        [RegularExpression("^[ARNDCQEGHILKMFPSTWYVarndcqeghilkmfpstwyv\\s]*", ErrorMessage = "Invalid characters, please enter letters only.")]
        public string Sequence
        {
            get
            {
                return _sequence;
            }

            set
            {
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                RaisePropertyChanged(SequencePropertyName);
            }
        }
        #endregion

        /// <summary>
        /// Writing the fields directly skips the setters, so a view bound after construction still
        /// reads these values but receives no change events for them.
        /// </summary>
        public AddEditDialogViewModel(string accession, string description, string sequence){
            _accession = accession;
            _description = description;
            _sequence = sequence;
        }
        public AddEditDialogViewModel()
        {

           
        }
    }
}
