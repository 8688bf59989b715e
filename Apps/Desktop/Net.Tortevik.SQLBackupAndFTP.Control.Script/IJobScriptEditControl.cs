using System;
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Script
{
	/// <summary>A control that edits a job's script text, which its window can focus and follow.</summary>
	public interface IJobScriptEditControl
	{
		event EventHandler<RoutedEventArgs> ScriptEditBoxGotFocus;

		event EventHandler<RoutedEventArgs> ScriptEditBoxLostFocus;

		void SetScriptEditFocus();
	}
}
