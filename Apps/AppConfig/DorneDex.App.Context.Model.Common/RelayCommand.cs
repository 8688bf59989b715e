using System;
using System.Threading.Tasks;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// A command whose body runs at once on the caller's thread.
	/// </summary>
	public class RelayCommand : RelayCommandBase
	{
		private readonly Action<object> _execute;

		public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null, string groupName = null)
			: base(canExecute, groupName)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		public override void Execute(object parameter)
		{
			// The body is synchronous, so the task has already ended when RunAsync returns.
			RunAsync(parameter, (p, ct) => { _execute(p); return Task.CompletedTask; }, default).Wait();
		}
	}
}
