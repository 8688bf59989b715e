using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Tools
{
	/// <summary>
	/// Changes a window's frame through its handle: hides its icon, disables its minimize and
	/// maximize buttons. Call from SourceInitialized on, once the handle exists; before, nothing
	/// is done.
	/// </summary>
	public static class WindowTools
	{
		public enum WindowButton
		{
			Minimize,
			Maximize
		}

		/// <summary>
		/// Win32 values for GetWindowLong indexes, window styles, SetWindowPos flags and
		/// WM_SETICON.
		/// </summary>
		private const int GwlStyle = -16;
		private const int GwlExStyle = -20;
		private const int WsMaximizeBox = 0x10000;
		private const int WsMinimizeBox = 0x20000;
		private const int WsExDlgModalFrame = 0x0001;
		private const int SwpNoSize = 0x0001;
		private const int SwpNoMove = 0x0002;
		private const int SwpNoZOrder = 0x0004;
		private const int SwpFrameChanged = 0x0020;
		private const int WmSetIcon = 0x0080;

		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hwnd, int index);

		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

		public static void RemoveIcon(this Window window)
		{
			var hwnd = new WindowInteropHelper(window).Handle;
			if (hwnd == IntPtr.Zero)
			{
				return;
			}
			// The modal dialog frame style is what removes the caption icon.
			SetWindowLong(hwnd, GwlExStyle, GetWindowLong(hwnd, GwlExStyle) | WsExDlgModalFrame);
			// Clears the big icon (wParam 1), then the small one (wParam 0).
			SendMessage(hwnd, WmSetIcon, new IntPtr(1), IntPtr.Zero);
			SendMessage(hwnd, WmSetIcon, IntPtr.Zero, IntPtr.Zero);
			// Makes the frame redraw with the new style, without moving, resizing or reordering
			// the window.
			SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoZOrder | SwpFrameChanged);
		}

		public static void DisableWindowButtons(this Window window, params WindowButton[] buttons)
		{
			foreach (var button in buttons)
			{
				DisableWindowButton(window, button);
			}
		}

		public static void DisableWindowButton(this Window window, WindowButton button)
		{
			var hwnd = new WindowInteropHelper(window).Handle;
			if (hwnd == IntPtr.Zero)
			{
				return;
			}
			var bit = button == WindowButton.Minimize ? WsMinimizeBox : WsMaximizeBox;
			// Clears only the chosen button's bit and keeps every other style bit.
			SetWindowLong(hwnd, GwlStyle, GetWindowLong(hwnd, GwlStyle) & ~bit);
		}
	}
}
