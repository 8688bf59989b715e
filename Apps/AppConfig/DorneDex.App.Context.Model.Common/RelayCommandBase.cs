using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Common part of RelayCommand and AsyncRelayCommand: the can-execute rule, the group, the
	/// events around the body, and the hand-on of unhandled errors to RelayCommandManager.
	/// </summary>
	public abstract class RelayCommandBase : IGroupedCommand
	{
		private readonly Func<object, bool> _canExecute;
		private int _running;

		protected RelayCommandBase(Func<object, bool> canExecute, string groupName)
		{
			_canExecute = canExecute;
			GroupName = groupName;
		}

		public event EventHandler<CommandBeforeExecuteEventArgs> BeforeExecute;

		public event EventHandler<CommandAfterExecuteEventArgs> AfterExecute;

		/// <summary>
		/// This is tied to WPF's CommandManager, so the UI asks CanExecute again on each requery;
		/// RunAsync forces one at the end.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public string GroupName { get; set; }

		/// <summary>
		/// This is a counter rather than a flag, since each overlapping run adds one and removes
		/// one.
		/// </summary>
		public bool IsRunning => Volatile.Read(ref _running) > 0;

		public virtual bool CanExecute(object parameter)
		{
			// There is no second run while this command or any command of its group is running.
			if (IsRunning || RelayCommandManager.IsGroupRunning(GroupName))
				return false;
			return _canExecute == null || _canExecute(parameter);
		}

		public abstract void Execute(object parameter);

		/// <summary>
		/// Runs the body between the events; returns the error that no handler took.
		/// </summary>
		protected async Task<Exception> RunAsync(object parameter, Func<object, CancellationToken, Task> body, CancellationToken ct)
		{
			Interlocked.Increment(ref _running);
			RelayCommandManager.EnterGroup(GroupName);
			Exception error = null;
			var cancelled = false;
			try
			{
				var before = new CommandBeforeExecuteEventArgs(parameter);
				BeforeExecute?.Invoke(this, before);
				// A cancel from BeforeExecute skips the body and reports cancelled with no error.
				if (before.Cancel)
					cancelled = true;
				else
					await body(parameter, ct).ConfigureAwait(false);
			}
			catch (OperationCanceledException ex)
			{
				error = ex;
				cancelled = true;
			}
			catch (Exception ex)
			{
				error = ex;
				// Any other failure counts as cancelled only if the token had been cancelled.
				cancelled = ct.IsCancellationRequested;
			}
			finally
			{
				RelayCommandManager.LeaveGroup(GroupName);
				Interlocked.Decrement(ref _running);
			}

			// Raised after the group is left and the counter is dropped, so handlers see the
			// command idle. After ConfigureAwait(false) this may run on a pool thread.
			var after = new CommandAfterExecuteEventArgs(parameter, error, cancelled);
			AfterExecute?.Invoke(this, after);
			RelayCommandManager.RaiseCommandError(this, after);
			RelayCommandManager.InvalidateRequerySuggested();
			// Returns what the handlers left in Error, not the caught exception.
			return after.Error;
		}
	}
}
