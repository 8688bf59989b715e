using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// A command whose body runs as a task on the thread pool (so its events are raised off the UI
	/// thread); Cancel stops the running body through its token.
	/// </summary>
	public class AsyncRelayCommand : RelayCommandBase
	{
		private readonly Func<object, CancellationToken, Task> _execute;
		private CancellationTokenSource _cts;
		private Task _currentTask = Task.CompletedTask;

		/// <summary>
		/// The task of the last execution (ended when none runs).
		/// </summary>
		public Task CurrentTask => Volatile.Read(ref _currentTask);

		public AsyncRelayCommand(Func<object, CancellationToken, Task> execute, Func<object, bool> canExecute = null, string groupName = null)
			: base(canExecute, groupName)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		public AsyncRelayCommand(Func<object, CancellationToken, Task> execute, string groupName)
			: this(execute, null, groupName)
		{
		}

		public override void Execute(object parameter)
		{
			ExecuteAsync(parameter);
		}

		/// <summary>
		/// Runs the body; the task ends with the error that no handler took, or without one.
		/// </summary>
		public Task ExecuteAsync(object parameter)
		{
			var cts = new CancellationTokenSource();
			Interlocked.Exchange(ref _cts, cts)?.Dispose();
			var task = Task.Run(async () =>
			{
				try
				{
					return await RunAsync(parameter, _execute, cts.Token).ConfigureAwait(false);
				}
				finally
				{
					Interlocked.CompareExchange(ref _cts, null, cts);
					cts.Dispose();
				}
			});
			Volatile.Write(ref _currentTask, task);
			return task;
		}

		public void Cancel()
		{
			try
			{
				Volatile.Read(ref _cts)?.Cancel();
			}
			catch (ObjectDisposedException)
			{
				// Ended meanwhile.
			}
		}
	}
}
