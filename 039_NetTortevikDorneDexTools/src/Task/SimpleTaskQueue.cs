/*
 * Runs queued actions one at a time, in FIFO order. Enqueue stores an entry under _syncRoot and
 * calls TryRun, which starts a task only when none is active. When that task finishes or its
 * timeout fires, ActionReset clears the active slot and calls TryRun again to start the next
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Tortevik.DorneDex.Tools.Task
{
	using Task = System.Threading.Tasks.Task;

	public class SimpleTaskQueue
	{
		private readonly Queue<(Action action, Action<Task> callBackTaskCreated, TimeSpan timeoout)> _tasks =
			new Queue<(Action action, Action<Task> callBackTaskCreated, TimeSpan timeoout)>();

		private Task _activeTask;
		private readonly object _syncRoot = new object();

		public void Enqueue(Action action, Action<Task> callBackTaskCreated, TimeSpan timeoout)
		{
			lock (_syncRoot)
			{
				_tasks.Enqueue((action, callBackTaskCreated, timeoout));
			}
			TryRun();
		}

		private void TryRun()
		{
			lock (_syncRoot)
			{
				if (_tasks.Count > 0 && _activeTask is null)
				{
					var tuple = _tasks.Dequeue();
					// The token only keeps an unstarted task from running; it does not stop an
					// action that is already running. A timed-out action can therefore keep
					// running while the next one starts.
					var cts = new CancellationTokenSource(tuple.timeoout);
					var task = new Task(tuple.action, cts.Token);
					_activeTask = task;
					tuple.callBackTaskCreated(task);
					void ActionReset()
					{
						if (_activeTask == task)
						{
							lock (_syncRoot)
							{
								if (_activeTask == task)
								{
									_activeTask = null;
								}
							}
						}
						cts.Dispose();
						if (task.IsCanceled)
						{
							task.Dispose();
						}
						TryRun();
					}
					cts.Token.Register(ActionReset);
					task.ContinueWith(task1 => { ActionReset(); }, cts.Token);
					task.Start();
				}
			}
		}
	}
}
