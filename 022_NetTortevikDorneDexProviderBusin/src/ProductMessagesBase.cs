/*
 * Base for a product's user-facing texts. Subclasses supply the status, description and
 * registration messages, some of them formatted with a version or agent name. This class adds
 * pass-through or null defaults.
 */
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public abstract class ProductMessagesBase : IProductMessages
	{
		/// <summary>
		/// Returns the text unchanged by default; a subclass can rewrite it.
		/// </summary>
		public virtual string UpdateServiceMessage(string messageText)
		{
			return messageText;
		}

		/// <summary>
		/// The protected setter lets a subclass replace the provider after construction.
		/// </summary>
		public IProductProvider ProductProvider { get; protected set; }

		public abstract string MainTextConnected(string version);

		public abstract string MainTextNotConnected(string version);

		public abstract string MainTextOffline { get; }

		public abstract string SecretKeyObtainMessage { get; }

		public abstract string AgentNameInfoMessage { get; }

		public abstract string ConnectedSuccessMessage { get; }

		public abstract string MainDescriptionWelcome { get; }

		public abstract string MainDescriptionProgress { get; }

		public abstract string MainDescriptionRegistered { get; }

		public abstract string MainDescriptionLoading { get; }

		public abstract string MainDescriptionUpdating { get; }

		public abstract string MainDescriptionUpdateCancelled { get; }

		public abstract string MainDescriptionUpdateError { get; }

		public abstract string MainDescriptionRemoving { get; }

		public abstract string MainDescriptionNtServiceOffline { get; }

		/// <summary>
		/// location and parameters default to null, so implementations must accept calls that pass
		/// only the agent name.
		/// </summary>
		public abstract string GetAgentRegisteredMessage(string agentName, string location = null, Dictionary<string, string> parameters = null);

		public abstract string RegistrationRemovingConfirmation { get; }

		public abstract string AgentRegistrationRemovedMessage { get; }

		public abstract string ConnectedCloseMessage { get; }

		public abstract string RegistrationCancelledMessage { get; }

		public abstract string RegisteredMainSubText { get; }

		public abstract string ConnectCommandText { get; }

		/// <summary>
		/// Null by default; a subclass overrides this to supply a dashboard label.
		/// </summary>
		public virtual string MyDashboardLabel
		{
			get
			{
				return null;
			}
		}

		protected ProductMessagesBase(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}
	}
}
