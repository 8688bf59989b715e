/*
 * Exposes the IClientTrace operations as a WCF service and forwards each one to a shared
 * ClientTraceHandler, together with the agent key from the current ServiceContext. Assigning
 * Context loads the posted entry type filter from the profile database and subscribes to the
 * handler's change events, which keep that filter current. Assigning a different context first
 * unsubscribes from the old one and clears the filter.
 */
namespace Tortevik.Net.DorneDex.Service.Trace {
	using System.ServiceModel;
	using System;
	using global::Net.Tortevik.DorneDex.Context.Context.Data;
	using global::Net.Tortevik.DorneDex.Defs.Model;
	using global::Net.Tortevik.DorneDex.Log.Trace;
	using global::Net.Tortevik.DorneDex.Messages.Client.Core;
	using global::Net.Tortevik.DorneDex.Messages.Data.Entities;
	using Tortevik.Net.DorneDex.Service.Context;

	/// <summary>
	/// One instance serves concurrent calls, so the handler and its filter are shared across
	/// threads.
	/// </summary>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true )]
	internal class ClientTraceService: IClientTrace {
		private ServiceContext _context;
		private volatile ClientTraceHandler _handler;
		private readonly object _syncRoot;

		#region Constructors

		public ClientTraceService( ServiceContext context ) {
			_syncRoot = new object();

			this.Context = context;
		}

		#endregion

		#region Properties

		public ServiceContext Context {
			get { return _context; }
			set {
				// Assigning the same context again does nothing, so its events are never
				// subscribed twice.
				if ( _context != value ) {
					if ( _context != null ) {
						DropContext( _context );
					}

					_context = value;

					if ( _context != null ) {
						SetContext( _context );
					}
				}
			}
		}

		private void SetContext( ServiceContext value ) {
			var handler = value.Handler;
			// With no handler, no filter is loaded and no events are wired, so the filter stays
			// null and only Error records are posted.
			if ( handler != null ) {
				// posted entry types
				using ( var dbHandler = new ContextDatabaseHandler( handler ) ) {
					this.Handler.PostedEntryTypes = dbHandler.Profile.LoadPostedLogEntryTypes();
				}

				handler.ProfileChange += ServiceContextOnProfileChanged;
				handler.WinEventLogEntryTypeChanged += ServiceContextOnWinEventLogEntryTypeChanged;
			}
		}

		private void DropContext( ServiceContext value ) {
			var handler = value.Handler;
			if ( handler != null ) {
				handler.ProfileChange -= ServiceContextOnProfileChanged;
				handler.WinEventLogEntryTypeChanged -= ServiceContextOnWinEventLogEntryTypeChanged;

				// posted entry types
				this.Handler.PostedEntryTypes = null;
			}
		}

		private void ServiceContextOnProfileChanged( object sender, EntityChangedEventArgs< AgentProfile > e ) {
			// Only profile updates change the filter. An update with no entity sets it to null,
			// which falls back to posting errors only.
			if ( e.Action == global::Net.Tortevik.DorneDex.Context.Context.Data.EntityAction.Updated ) {
				this.Handler.PostedEntryTypes = e.Entity?.LogEntryTypes;
			}
		}

		private void ServiceContextOnWinEventLogEntryTypeChanged( object sender, EntityChangedEventArgs< WinEventLogEntryType[] > e ) {
			this.Handler.PostedEntryTypes = e.Entity;
		}

		protected ClientTraceHandler Handler {
			get {
				// The volatile field and the lock together make concurrent first callers share one
				// handler.
				if ( _handler == null ) {
					lock ( _syncRoot ) {
						if ( _handler == null ) {
							_handler = new ClientTraceHandler();
						}
					}
				}

				return _handler;
			}
		}

		#endregion
		#region IClientTrace members

		public void Trace( WindowsEventLogRecord logRecord ) {
			// Context and its AgentIdentificator are dereferenced here, so either being null
			// throws.
			this.Handler.Trace( this.Context.AgentIdentificator.AgentKey, logRecord );
		}

		public DataMessageRef SendMessage( DataMessage message ) {
			return this.Handler.SendMessage( this.Context.AgentIdentificator.AgentKey, message );
		}

		public DataMessage GetMessage( DataMessageRef messageRef ) {
			return this.Handler.GetMessage( this.Context.AgentIdentificator.AgentKey, messageRef );
		}

		public MessageCancelResult CancelMessage( DataMessageRef messageRef, bool cancelProcess ) {
			return this.Handler.CancelMessage( this.Context.AgentIdentificator.AgentKey, messageRef, cancelProcess );
		}

		public void SetRequestParameters( RequestParameters requestParameters ) {
			this.Context.MessagesHandler.MessageClient.ListenerClient.UpdateRequestParameters( requestParameters );
		}

		#endregion
	}
}
