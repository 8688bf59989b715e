using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>Makes the model's commands, and tells the app of the errors they stop on.</summary>
	public static class CommandFactory
	{
		/// <summary>Raised when a command fails; a listener that showed the error marks it handled.</summary>
		public static event EventHandler<CommandErrorEventArgs> CommandError;

		public static DelegateCommand Create(Action<object> execute, Func<object, bool> canExecute = null)
		{
			return new DelegateCommand(execute, canExecute);
		}

		/// <summary>True when some listener handled the error.</summary>
		internal static bool OnCommandError(CommandErrorEventArgs args)
		{
			CommandError?.Invoke(args.Command, args);
			return args.IsHandled;
		}
	}
}
