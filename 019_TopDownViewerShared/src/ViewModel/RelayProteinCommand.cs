/*
 * Wraps a pair of delegates as an undoable IProteinCommand with a name and description. Execute
 * runs the execute delegate and sets HasExecuted; UnDo runs the undo delegate and clears it. A
 * null delegate is skipped, but the flag still changes. HasExecuted raises PropertyChanged only
 * when its value actually changes.
 */
using System;
using System.ComponentModel;
using TopDown.Interfaces;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class RelayProteinCommand : IProteinCommand, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly Action _execute;
        private readonly Action _undo;

        private bool _hasExecuted;

        public RelayProteinCommand(string name, string description, Action execute, Action undo)
        {
            Name = name;
            Description = description;
            _execute = execute;
            _undo = undo;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }

        public bool HasExecuted
        {
            get { return _hasExecuted; }
            set
            {
                if (_hasExecuted != value)
                {
                    _hasExecuted = value;
                    RaisePropertyChanged("HasExecuted");
                }
            }
        }

        /// <summary>
        /// The flag is set after the delegate returns, so if the delegate throws, HasExecuted keeps
        /// its old value.
        /// </summary>
        public void Execute()
        {
            if (_execute != null)
            {
                _execute();
            }
            HasExecuted = true;
        }

        public void UnDo()
        {
            if (_undo != null)
            {
                _undo();
            }
            HasExecuted = false;
        }

        #region PropertyChanged

        /// <summary>
        /// Copying the handler into a local first would keep it from changing between the null
        /// check and the call.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
