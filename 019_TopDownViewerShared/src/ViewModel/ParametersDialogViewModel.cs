using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using TopDown.ResultReport;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class ParametersDialogViewModel : ViewModelBase
    {
        #region ParameterGroups

        /// <summary>
        /// The <see cref="ParameterGroups" /> property's name.
        /// </summary>
        public const string ParameterGroupsPropertyName = "ParameterGroups";

        private ObservableCollection<ResultParameterGroup> _parameterGroups;

        /// <summary>
        /// Sets and gets the ParameterGroups property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<ResultParameterGroup> ParameterGroups
        {
            get
            {
                return _parameterGroups;
            }

            set
            {
                if (_parameterGroups == value)
                {
                    return;
                }
                _parameterGroups = value;
                RaisePropertyChanged(ParameterGroupsPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Replaces ParameterGroups with a new collection and groups the parameters by search name,
        /// or by group name when the search name is null or empty.
        /// </summary>
        public void GenerateGroups(IEnumerable<IResultParameter> parameters)
        {
            // The dictionary gives constant-time lookup while ParameterGroups keeps groups in the
            // order their first parameter appears.
            var dict = new Dictionary<string, ResultParameterGroup>();
            ParameterGroups = new ObservableCollection<ResultParameterGroup>();

            foreach (var parameter in parameters)
            {
                // A null or empty group name as well as an empty search name would give a null
                // key, and the dictionary lookup throws on it.
                var name = !string.IsNullOrEmpty(parameter.SearchName) ? parameter.SearchName : parameter.GroupName;
                if (!dict.ContainsKey(name))
                {
                    var group = new ResultParameterGroup
                    {
                        Name = name,
                        Parameters = new ObservableCollection<IResultParameter>
                        {
                            parameter
                        }
                    };
                    dict.Add(name, group);
                    ParameterGroups.Add(group);
                }
                else
                {
                    // Later parameters with the same name are appended in input order to the group
                    // made for the first one.
                    dict[name].Parameters.Add(parameter);
                }
            }
        }
    }

    /// <summary>
    /// A named group of result parameters as shown in the parameters dialog.
    /// </summary>
    public class ResultParameterGroup : ViewModelBase
    {
        #region Name

        /// <summary>
        /// The <see cref="Name" /> property's name.
        /// </summary>
        public const string NamePropertyName = "Name";

        private string _name;

        /// <summary>
        /// Sets and gets the Name property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }

        #endregion
        #region Parameters

        /// <summary>
        /// The <see cref="Parameters" /> property's name.
        /// </summary>
        public const string ParametersPropertyName = "Parameters";

        private ObservableCollection<IResultParameter> _parameters;

        /// <summary>
        /// Sets and gets the Parameters property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<IResultParameter> Parameters
        {
            get
            {
                return _parameters;
            }

            set
            {
                if (_parameters == value)
                {
                    return;
                }
                _parameters = value;
                RaisePropertyChanged(ParametersPropertyName);
            }
        }

        #endregion
        
    }
}
