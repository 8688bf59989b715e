using System;
using System.Windows;
using System.Windows.Interop;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Tools
{
	/// <summary>A WPF window as the owner of a Windows Forms dialog (folder and file choosers).</summary>
	public class Win32WindowWrapper : System.Windows.Forms.IWin32Window
	{
		public Win32WindowWrapper(Window window)
		{
			Handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
		}

		public IntPtr Handle { get; }
	}
}
