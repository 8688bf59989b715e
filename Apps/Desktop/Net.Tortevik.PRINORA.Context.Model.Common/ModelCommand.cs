using System;
using System.Windows.Input;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>
	/// A command of the model: runs its action, tells before and after, and hands an error to
	/// <see cref="CommandFactory"/>; an error nobody handled goes on to the caller.
	/// </summary>
	public class ModelCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Func<object, bool> _canExecute;

		public ModelCommand(Action<object> execute, Func<object, bool> canExecute = null)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public event EventHandler<CommandEventArgs> BeforeExecute;

		public event EventHandler<CommandEventArgs> AfterExecute;

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			BeforeExecute?.Invoke(this, new CommandEventArgs(parameter));
			Exception error = null;
			try
			{
				_execute(parameter);
			}
			catch (Exception ex)
			{
				error = ex;
				if (!CommandFactory.OnCommandError(this, ex))
				{
					throw;
				}
			}
			finally
			{
				AfterExecute?.Invoke(this, new CommandEventArgs(parameter, error));
			}
		}
	}
}
