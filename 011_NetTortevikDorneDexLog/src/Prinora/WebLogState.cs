using System;

namespace Net.Tortevik.DorneDex.Log.Prinora
{
	/// <summary>
	/// Byte-based with no data contract. Unknow = 0 is the value every new field starts with.
	/// </summary>
	public enum WebLogState : byte
	{
		/// <summary>Unknow state</summary>
		Unknow					= 0,

		/// <summary>Need to send the action</summary>
        NeedToSend				= 1,

        /// <summary>Action is was sended</summary>
        Sent					= 2,

		/// <summary>The error state</summary>
        Failed					= 3,

		/// <summary>Send forbidden</summary>
        Forbidden				= 4
	}
}
