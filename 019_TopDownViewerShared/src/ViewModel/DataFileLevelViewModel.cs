/*
 * Holds one data file with the category values assigned to it. Values are matched by category id.
 * AddOrReplaceCategoryValue replaces a differing value and reports the swap through
 * LevelManuallyChanged. AddCategoryValueIfNotSet adds only when the category has no value, and
 * RemoveValueForCategory deletes a category's value. Name is derived from the data file and is
 * notified together with it.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.InstrumentData;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class DataFileLevelViewModel : ViewModelBase
    {
        public DataFileLevelViewModel()
        {
            this.CategoryValues = new ObservableCollection<ProjectCategoryValue>();
        }

        /// <summary>
        /// Raised only by AddOrReplaceCategoryValue, and only when an existing category gets a
        /// value with a different id.
        /// </summary>
        public event EventHandler<LevelManuallyChangedEventArgs> LevelManuallyChanged;
        protected virtual void RaiseLevelManuallyChanged(ProjectCategoryValue originalLevel, ProjectCategoryValue newLevel)
        {
            var handler = this.LevelManuallyChanged;
            handler?.Invoke(this, new LevelManuallyChangedEventArgs
            {
                OriginalLevel = originalLevel,
                NewLevel = newLevel
            });
        }

        /// <summary>
        /// Returns null while no data file is assigned.
        /// </summary>
        public string Name
        {
            get
            {
                if (DataFile == null)
                    return null;
                return DataFile.Name;
            }
        }

        public const string DataFilePropertyName = "DataFile";
        IDataFileSummary _dataFile;
        public IDataFileSummary DataFile
        {
            get
            {
                return this._dataFile;
            }
            set
            {
                if (this._dataFile == value) return;
                this._dataFile = value;
                this.RaisePropertyChanged(DataFilePropertyName);
                // Name depends on DataFile, so both notifications are needed for bindings to
                // refresh.
                this.RaisePropertyChanged("Name");
            }
        }

        public const string CategoryValuesPropertyName = "CategoryValues";
        private ObservableCollection<ProjectCategoryValue> _categoryValues;
        public ObservableCollection<ProjectCategoryValue> CategoryValues
        {
            get
            {
                return this._categoryValues;
            }
            set
            {
                if (this._categoryValues == value) return;
                this._categoryValues = value;
                this.RaisePropertyChanged(CategoryValuesPropertyName);
            }
        }

        /// <summary>
        /// Finds the first value whose category id matches. If its id differs from the new value's
        /// id, the old value is removed and the new one is appended at the end, so the list order
        /// changes, and the event fires. The same id does nothing. An unmatched category is simply
        /// added, with no event.
        /// </summary>
        public void AddOrReplaceCategoryValue(ProjectCategoryValue newCategoryValue)
        {
            ProjectCategoryValue originalLevel = null;
            ProjectCategoryValue newLevel = null;
            foreach (var categoryValue in this.CategoryValues)
            {
                if (categoryValue.Category.Id==newCategoryValue.Category.Id)
                {
                    originalLevel = categoryValue;
                    newLevel = newCategoryValue;
                    break;
                }
            }

            if (originalLevel!=null)
            {
                if (originalLevel.Id!=newLevel.Id)
                {
                    this.CategoryValues.Remove(originalLevel);
                    this.CategoryValues.Add(newLevel);
                    RaiseLevelManuallyChanged(originalLevel, newLevel);
                }
            }
            else
            {
                this.CategoryValues.Add(newCategoryValue);
            }
        }

        /// <summary>
        /// The first value set for a category wins; later calls for that category id are ignored,
        /// and no event is raised.
        /// </summary>
        public void AddCategoryValueIfNotSet(ProjectCategoryValue newCategoryValue)
        {
            var alreadyExists = false;
            foreach (var categoryValue in this.CategoryValues)
            {
                if (categoryValue.Category.Id == newCategoryValue.Category.Id)
                {
                    alreadyExists = true;
                    break;
                }
            }
            if (!alreadyExists)
            {
                this.CategoryValues.Add(newCategoryValue);
            }
        }

        /// <summary>
        /// Removes only the first value whose category id matches; no match leaves the list
        /// unchanged.
        /// </summary>
        public void RemoveValueForCategory(ProjectCategory category)
        {
            var matchingValue = CategoryValues.FirstOrDefault(categoryValue => categoryValue.Category.Id==category.Id);
            if (matchingValue!=null)
            {
                CategoryValues.Remove(matchingValue);
            }
        }
    }

    public class LevelManuallyChangedEventArgs : EventArgs
    {
        public ProjectCategoryValue OriginalLevel { get; set; }
        public ProjectCategoryValue NewLevel { get; set; }
    }
}
