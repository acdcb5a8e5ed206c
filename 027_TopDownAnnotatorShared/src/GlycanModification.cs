/*
 * Holds one glycan's monosaccharide counts, with a text label built from them, six
 * change-notifying integer slots and a string-keyed count table. Create sets the four counts and
 * composes Description once. Callers fill the table through UpdateCountDictionary. Only the six
 * slots and Description raise PropertyChanged, and each does so only when its value actually
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TopDown.Annotator.Shared
{
    public class GlycanModification : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// The four counts are plain auto-properties, so setting them later raises no event and
        /// leaves Description as it was.
        /// </summary>
        public int GlcCount { get; set; }
        public int GlcNAcCount { get; set; }
        public int HexCount { get; set; }
        public int ManCount { get; set; }

        /// <summary>
        /// Builds the label by appending each non-zero count in a fixed order: Glc, GlcNAc, Hex,
        /// Man. For example, Create(0, 2, 0, 3) gives "GlcNAc2Man3". If all four counts are zero,
        /// Description stays null. A negative count is non-zero, so it is appended as it is, giving
        /// "Glc-1".
        /// </summary>
        public static GlycanModification Create(int glcCount, int glcNAcCount, int hexCount, int manCount)
        {
            var result = new GlycanModification();
            result.GlcCount = glcCount;
            result.GlcNAcCount = glcNAcCount;
            result.HexCount = hexCount;
            result.ManCount = manCount;

            if (glcCount != 0)
            {
                // Description starts out null, and C# treats null as empty in string
                // concatenation, so the first append yields just the label. Each += goes through
                // the setter, which raises PropertyChanged, but a freshly built object has no
                // subscribers yet.
                result.Description += "Glc" + glcCount;
            }

            if(glcNAcCount != 0)
            {
                result.Description += "GlcNAc" + glcNAcCount;
            }

            if (hexCount != 0)
            {
                result.Description += "Hex" + hexCount;
            }

            if (manCount != 0)
            {
                result.Description += "Man" + manCount;
            }

            return result;
        }

        /// <summary>
        /// Inserts or overwrites, so a repeated type replaces the old count rather than adding to
        /// it. Keys use the default case-sensitive string comparison, and a null type throws from
        /// Dictionary.
        /// </summary>
        public void UpdateCountDictionary(string type, int count)
        {
            if (TypeCountDictionary.ContainsKey(type))
            {
                TypeCountDictionary[type] = count;
            }
            else
            {
                TypeCountDictionary.Add(type, count);
            }
        }        


        public const string GlycanOnePropertyName = "GlycanOne";
        private int _glycanOne = 0;

        public int GlycanOne
        {
            get
            {
                return _glycanOne;
            }

            set
            {
                // Returning early on an equal value stops listeners from receiving redundant
                // notifications. The other five slots follow the same pattern.
                if (_glycanOne == value)
                {
                    return;
                }

                _glycanOne = value;
                RaisePropertyChanged(GlycanOnePropertyName);
            }
        }

        public const string GlycanTwoPropertyName = "GlycanTwo";
        private int _glycanTwo = 0;

        public int GlycanTwo
        {
            get
            {
                return _glycanTwo;
            }

            set
            {
                if (_glycanTwo == value)
                {
                    return;
                }

                _glycanTwo = value;
                RaisePropertyChanged(GlycanTwoPropertyName);
            }
        }

        public const string GlycanThreePropertyName = "GlycanThree";
        private int _glycanThree = 0;

        public int GlycanThree
        {
            get
            {
                return _glycanThree;
            }

            set
            {
                if (_glycanThree == value)
                {
                    return;
                }

                _glycanThree = value;
                RaisePropertyChanged(GlycanThreePropertyName);
            }
        }

        public const string GlycanFourPropertyName = "GlycanFour";
        private int _glycanFour = 0;

        public int GlycanFour
        {
            get
            {
                return _glycanFour;
            }

            set
            {
                if (_glycanFour == value)
                {
                    return;
                }

                _glycanFour = value;
                RaisePropertyChanged(GlycanFourPropertyName);
            }
        }

        public const string GlycanFivePropertyName = "GlycanFive";
        private int _glycanFive = 0;

        public int GlycanFive
        {
            get
            {
                return _glycanFive;
            }

            set
            {
                if (_glycanFive == value)
                {
                    return;
                }

                _glycanFive = value;
                RaisePropertyChanged(GlycanFivePropertyName);
            }
        }

        public const string GlycanSixPropertyName = "GlycanSix";
        private int _glycanSix = 0;

        public int GlycanSix
        {
            get
            {
                return _glycanSix;
            }

            set
            {
                if (_glycanSix == value)
                {
                    return;
                }

                _glycanSix = value;
                RaisePropertyChanged(GlycanSixPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Description" /> property's name.
        /// </summary>
        public const string DescriptionPropertyName = "Description";

        private string _description;

        /// <summary>
        /// Sets and gets the Description property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                // String == compares contents, so assigning an equal string raises no event.
                if (_description == value)
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(DescriptionPropertyName);
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The table's setter is public, so UpdateCountDictionary always works on whichever
        /// instance is currently assigned.
        /// </summary>
        public Dictionary<string, int> TypeCountDictionary { get; set; } = new();
        #endregion Properties

        /// <summary>
        /// Protected so that derived classes can raise notifications for their own properties. When
        /// nothing is subscribed to PropertyChanged, the call does nothing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
