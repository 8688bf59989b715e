using System;
using Net.Tortevik.DorneDex.Messages.Client.Core;

namespace Tortevik.Net.DorneDex.Service.Client.Connection
{
	/// <summary>
	/// The handler receives a checkup result and decides through ConfirmCheckup whether it is
	/// confirmed.
	/// </summary>
	public class HasMessagesEventArgs: EventArgs
	{
		public HasMessagesEventArgs(ICheckupResult checkupResult)
		{
			CheckupResult = checkupResult;
			ConfirmCheckup = true;
		}

		public ICheckupResult CheckupResult { get; }

		/// <summary>
		/// If the handler sets to false then the checkup result is not confirmed and can be re checked. Checkup is true by default.
		/// </summary>
		public bool ConfirmCheckup { get; set; }
	}
}
