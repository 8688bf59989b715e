using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>A model object the windows bind to: tells of its properties before and after they change.</summary>
	public abstract class ModelBase : INotifyPropertyChanged, INotifyPropertyChanging
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public event PropertyChangingEventHandler PropertyChanging;

		protected void OnPropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Both events are skipped on equal values. PropertyChanging comes before the write, so its
		/// handlers still read the old value.
		/// </summary>
		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
			field = value;
			OnPropertyChanged(name);
			return true;
		}
	}
}
