using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>Makes the model's commands, and tells the app of the errors they stop on.</summary>
	public static class CommandFactory
	{
		/// <summary>Raised when a command fails; a listener that showed the error marks it handled.</summary>
		public static event EventHandler<CommandErrorEventArgs> CommandError;

		public static ModelCommand Create(Action<object> execute, Func<object, bool> canExecute = null)
		{
			return new ModelCommand(execute, canExecute);
		}

		/// <summary>True when some listener handled the error.</summary>
		internal static bool OnCommandError(object command, Exception error)
		{
			var args = new CommandErrorEventArgs(command, error);
			CommandError?.Invoke(command, args);
			return args.IsHandled;
		}
	}
}
