/*
 * Forwards an agent's Windows event log records and data messages to remote WCF clients, passing
 * the agent key with each call. Each operation creates a new client through a factory method and
 * hands it to WcfExtensions.UsingA or UsingF, which run that one call on it. Trace decides whether
 * a record is sent from its Force flag and from the PostedEntryTypes filter, which the owning
 * service keeps up to date.
 */
namespace Tortevik.Net.DorneDex.Service.Trace {
	using System;
	using System.Linq;
	using NLog;
	using global::Net.Tortevik.DorneDex.Defs.Model;
	using global::Net.Tortevik.DorneDex.Log.Trace;
	using global::Net.Tortevik.DorneDex.Messages.Client.Core;
	using global::Net.Tortevik.DorneDex.Messages.Core;
	using Tortevik.Net.DorneDex.Service.Trace.Ext;
	using global::Net.Tortevik.DorneDex.Tools.Wcf;
	using global::Net.Tortevik.DorneDex.Web.Client.ClientTrace;
	using global::Net.Tortevik.DorneDex.Web.Client.Model;
	using global::Net.Tortevik.DorneDex.Web.Client.Model.Ext;
	using global::Net.Tortevik.DorneDex.Web.Client.Receiver;
	using global::Net.Tortevik.DorneDex.Web.Client.Sender;
	using WinEventLogEntryType = global::Net.Tortevik.DorneDex.Defs.Model.WinEventLogEntryType;

	internal class ClientTraceHandler {
		private static volatile WinEventLogEntryType[] _defaultPostedEntryTypes;
		private static readonly object SyncRoot = new object();

		#region Public

		/// <summary>
		/// Forced records are always posted. Otherwise a non-null PostedEntryTypes posts only the
		/// listed entry types, so an empty array posts nothing, and a null filter posts only Error
		/// entries. Example: with filter {Warning}, an unforced Error record is not sent.
		/// </summary>
		public void Trace( string agentKey, WindowsEventLogRecord logRecord ) {
			var log = Logger;

			log.Debug( "{0}. EventId: \"{1}\"; LogEntryType: \"{2}\"; Force: \"{3}\"", "Trace", logRecord.EventId, logRecord.LogEntryType, logRecord.Force );

			try {
				if ( logRecord.Force ) {
					WcfExtensions.UsingA(
						CreateTraceClient,
						client => client.TraceEvent( agentKey, logRecord.ToWebData() )
					);
				}
				else {
					// filter
					var entryTypes = this.PostedEntryTypes;
					if ( entryTypes != null ) {
						if ( entryTypes.Contains( logRecord.LogEntryType ) ) {
							// post
							WcfExtensions.UsingA(
								CreateTraceClient,
								client => client.TraceEvent( agentKey, logRecord.ToWebData() )
							);
						}
					}
					else {
						if ( logRecord.LogEntryType == WinEventLogEntryType.Error ) {
							// post
							WcfExtensions.UsingA(
								CreateTraceClient,
								client => client.TraceEvent( agentKey, logRecord.ToWebData() )
							);
						}
					}
				}
			}
			catch ( Exception e ) {
				// Failures are logged here and rethrown to the caller.
				log.Error( e, "Trace" );
				throw;
			}

			log.Debug( "{0}. Return", "Trace" );
		}

		public WinEventLogEntryType[] PostedEntryTypes { get; set; }

		public DataMessageRef SendMessage( string agentKey, DataMessage message ) {
			return WcfExtensions.UsingF(
				CreateSenderClient,
				client => client.SendMessage( agentKey, ( (IMessage)message ).ToDataMessage() )
			);
		}

		public DataMessage GetMessage( string agentKey, DataMessageRef messageRef ) {
			return WcfExtensions.UsingF(
				CreateReceiverClient,
				client => client.GetMessage( agentKey, messageRef )
			);
		}

		public MessageCancelResult CancelMessage( string agentKey, DataMessageRef messageRef, bool cancelProcess ) {
			var result = WcfExtensions.UsingF(
				CreateSenderClient,
				client => client.CancelMessage( agentKey, messageRef, cancelProcess )
			);

			// Copies the three result fields into a new MessageCancelResult for the caller.
			return new MessageCancelResult { Error = result.Error, IsCancelled = result.IsCancelled, Message = result.Message };
		}

		#endregion

		#region Protected

		protected ClientTraceClient CreateTraceClient() {
			return ServiceProvider.CreateClientTraceClient();
		}

		protected SenderClient CreateSenderClient() {
			return ServiceProvider.CreateSender();
		}

		protected ReceiverClient CreateReceiverClient() {
			return ServiceProvider.CreateReceiverClient();
		}

		#endregion

		#region Propertise

		private static Logger Logger {
			get { return LogManager.GetCurrentClassLogger(); }
		}

		#endregion
	}
}
