using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>A model command made of an action (and, if given, of the test whether it can run).</summary>
	public class DelegateCommand : AbstractCommand
	{
		private readonly Action<object> _execute;
		private readonly Func<object, bool> _canExecute;

		public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public override bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		protected override void OnExecute(object parameter)
		{
			_execute(parameter);
		}
	}
}
