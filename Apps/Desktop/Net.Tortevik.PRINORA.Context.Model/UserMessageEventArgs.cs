using System;
using System.Windows;

namespace Net.Tortevik.PRINORA.Context.Model
{
	/// <summary>A message the model has for the user (the main window shows it in a message box).</summary>
	public class UserMessageEventArgs : EventArgs
	{
		public UserMessageEventArgs(string message, MessageBoxImage messageBoxImage)
		{
			Message = message;
			MessageBoxImage = messageBoxImage;
		}

		public string Message { get; }

		public MessageBoxImage MessageBoxImage { get; }
	}
}
