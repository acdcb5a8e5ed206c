/*
 * Pairs a display label with an immutable value of any type, for binding lists such as the FDR
 * cutoff choices. The Value setter compares with EqualityComparer<T>.Default, so both value types
 * and null references compare correctly.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace TopDown.Viewer.Shared.ViewModel
{
	public class ValueWrapperViewModel<T> : ViewModelBase
	{
		public const string NamePropertyName = "Name";
		private string _name;

		public const string ValuePropertyName = "Value";
		private T _value;

		public ValueWrapperViewModel(string name, T value)
		{
			Name = name;
			Value = value;
		}

		public string Name
		{
			get { return _name; }
			private set
			{
				if (_name == value)
				{
					return;
				}

				_name = value;
				RaisePropertyChanged(NamePropertyName);
			}
		}

		public T Value
		{
			get { return _value; }
			private set
			{
				if (EqualityComparer<T>.Default.Equals(_value, value))
				{
					return;
				}

				_value = value;
				RaisePropertyChanged(ValuePropertyName);
			}
		}
	}
}
