using System.ComponentModel;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// An enum value that a list shows with a check box or radio button (IsSelected).
	/// </summary>
	public class EnumSelectModel<T> : EnumModel<T>, INotifyPropertyChanged where T : struct
	{
		private bool _isSelected;

		public EnumSelectModel(T value)
			: base(value)
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
				}
			}
		}
	}
}
