using System.ComponentModel;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Raised before a command's body runs; setting Cancel skips the body (AfterExecute is then
	/// raised as cancelled).
	/// </summary>
	public class CommandBeforeExecuteEventArgs : CancelEventArgs
	{
		public CommandBeforeExecuteEventArgs(object parameter)
		{
			Parameter = parameter;
		}

		public object Parameter { get; }

		public override string ToString()
		{
			return string.Format("Parameter: \"{0}\"; Cancel: \"{1}\"", Parameter, Cancel);
		}
	}
}
