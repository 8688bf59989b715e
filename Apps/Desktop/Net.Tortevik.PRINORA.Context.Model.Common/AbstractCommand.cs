using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>
	/// A command of the model: runs its work (<see cref="OnExecute"/>), tells before and after,
	/// and hands an error first to its own listeners (<see cref="Error"/>), then to
	/// <see cref="CommandFactory"/>; an error nobody handled goes on to the caller.
	/// </summary>
	public abstract class AbstractCommand : ICommand
	{
		public event EventHandler<CommandEventArgs> BeforeExecute;

		public event EventHandler<CommandEventArgs> AfterExecute;

		public event EventHandler<CommandErrorEventArgs> Error;

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public virtual bool CanExecute(object parameter)
		{
			return true;
		}

		protected abstract void OnExecute(object parameter);

		public void Execute()
		{
			Execute(null);
		}

		/// <summary>Runs the command on a pool thread (for work the window need not wait for).</summary>
		public Task ExecuteAsync(object parameter)
		{
			return Task.Run(() => Execute(parameter));
		}

		public void Execute(object parameter)
		{
			// A listener may hand the work another parameter (e.g. the arguments a progress window follows).
			var before = new CommandEventArgs(parameter);
			BeforeExecute?.Invoke(this, before);
			parameter = before.Parameter;
			if (before.IsCancelled)
			{
				AfterExecute?.Invoke(this, new CommandEventArgs(parameter) { IsCancelled = true });
				return;
			}
			Exception error = null;
			try
			{
				OnExecute(parameter);
			}
			catch (Exception ex)
			{
				error = ex;
				var args = new CommandErrorEventArgs(this, parameter, ex);
				Error?.Invoke(this, args);
				if (!args.IsHandled && !CommandFactory.OnCommandError(args))
				{
					throw;
				}
			}
			finally
			{
				AfterExecute?.Invoke(this, new CommandEventArgs(parameter, error) { IsCancelled = error != null });
			}
		}
	}
}
