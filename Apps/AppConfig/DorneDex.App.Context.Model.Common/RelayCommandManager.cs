using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// What the app's commands share: the groups now running (a command can't start while another
	/// of its group runs), and the errors no handler took (CommandError; the app shows them).
	/// </summary>
	public static class RelayCommandManager
	{
		private static readonly Dictionary<string, int> RunningGroups = new Dictionary<string, int>();

		public static event EventHandler<CommandAfterExecuteEventArgs> CommandError;

		public static bool IsGroupRunning(string groupName)
		{
			if (string.IsNullOrEmpty(groupName))
				return false;
			lock (RunningGroups)
				return RunningGroups.ContainsKey(groupName);
		}

		internal static void EnterGroup(string groupName)
		{
			if (string.IsNullOrEmpty(groupName))
				return;
			lock (RunningGroups)
			{
				RunningGroups.TryGetValue(groupName, out var count);
				RunningGroups[groupName] = count + 1;
			}
		}

		internal static void LeaveGroup(string groupName)
		{
			if (string.IsNullOrEmpty(groupName))
				return;
			lock (RunningGroups)
			{
				if (RunningGroups.TryGetValue(groupName, out var count))
				{
					if (count <= 1)
						RunningGroups.Remove(groupName);
					else
						RunningGroups[groupName] = count - 1;
				}
			}
		}

		internal static void RaiseCommandError(object sender, CommandAfterExecuteEventArgs e)
		{
			if (e.Error != null)
				CommandError?.Invoke(sender, e);
		}

		internal static void InvalidateRequerySuggested()
		{
			try
			{
				Requery();
			}
			catch (Exception)
			{
				// No WPF (Mono) or no dispatcher: nothing to refresh.
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Requery()
		{
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
