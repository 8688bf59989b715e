using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// Base of the agent's models: raises PropertyChanged when a value really changes.
	/// </summary>
	public abstract class NotifyModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns false and raises nothing when the default comparer finds the values equal; for
		/// classes without their own Equals, that means the same reference.
		/// </summary>
		protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
