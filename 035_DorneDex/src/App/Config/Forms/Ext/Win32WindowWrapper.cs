/*
 * Wraps either a raw window handle or a WPF Window's handle as a WinForms IWin32Window, so
 * WinForms APIs that take an owner window can use it.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace DorneDex.App.Config.Forms.Ext
{
    public class Win32WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public Win32WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public Win32WindowWrapper(Window window)
        {
            Handle = new WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle { get; }
    }
}
