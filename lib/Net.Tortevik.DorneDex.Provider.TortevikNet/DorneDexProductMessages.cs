using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// The texts the desktop apps show about the agent's connection to the web service.
	/// </summary>
	public class DorneDexProductMessages : ProductMessagesBase
	{
		public DorneDexProductMessages(IProductProvider productProvider)
			: base(productProvider)
		{
		}

		private string ServiceName
		{
			// Read on every call, so the texts follow the current ProductInfo.
			get { return ProductProvider.ProductInfo.ServiceName; }
		}

		private string ProductName
		{
			get { return ProductProvider.ProductInfo.ProductName; }
		}

		public override string MainTextConnected(string version)
		{
			// The version is left out when empty. With "2.0": "<ProductName> 2.0 is connected to
			// <ServiceName>".
			return string.IsNullOrEmpty(version) ? ProductName + " is connected to " + ServiceName : ProductName + " " + version + " is connected to " + ServiceName;
		}

		public override string MainTextNotConnected(string version)
		{
			return string.IsNullOrEmpty(version) ? ProductName + " is not connected to " + ServiceName : ProductName + " " + version + " is not connected to " + ServiceName;
		}

		public override string MainTextOffline
		{
			get { return ProductName + " is offline"; }
		}

		public override string SecretKeyObtainMessage
		{
			get { return "Open your " + ServiceName + " account to get the secret key of this computer."; }
		}

		public override string AgentNameInfoMessage
		{
			get { return "The computer is shown under this name in your " + ServiceName + " account."; }
		}

		public override string ConnectedSuccessMessage
		{
			get { return "This computer is now connected to " + ServiceName + "."; }
		}

		public override string MainDescriptionWelcome
		{
			get { return "Connect this computer to " + ServiceName + " to back up its databases on a schedule."; }
		}

		public override string MainDescriptionProgress
		{
			get { return "Connecting to " + ServiceName + "..."; }
		}

		public override string MainDescriptionRegistered
		{
			get { return "Backup jobs of this computer are managed in your " + ServiceName + " account."; }
		}

		public override string MainDescriptionLoading
		{
			get { return "Loading..."; }
		}

		public override string MainDescriptionUpdating
		{
			get { return ProductName + " is being updated..."; }
		}

		public override string MainDescriptionUpdateCancelled
		{
			get { return "The update was cancelled."; }
		}

		public override string MainDescriptionUpdateError
		{
			get { return "The update failed. See the log for details."; }
		}

		public override string MainDescriptionRemoving
		{
			get { return "Disconnecting from " + ServiceName + "..."; }
		}

		public override string MainDescriptionNtServiceOffline
		{
			get { return "The " + ProductProvider.EnvironmentInfo.NtServiceDisplayedName + " service is not running."; }
		}

		/// <summary>
		/// Location and parameters may be missing; each parameter is added as "name: value".
		/// </summary>
		public override string GetAgentRegisteredMessage(string agentName, string location = null, Dictionary<string, string> parameters = null)
		{
			string text = "This computer is connected to " + ServiceName + " as \"" + agentName + "\"";
			if (!string.IsNullOrEmpty(location))
			{
				text += " (" + location + ")";
			}
			text += ".";
			// Null or empty parameters add nothing after the first full stop.
			if (parameters != null && parameters.Count > 0)
			{
				text += " " + string.Join("; ", parameters.Select(x => x.Key + ": " + x.Value)) + ".";
			}
			return text;
		}

		public override string RegistrationRemovingConfirmation
		{
			get { return "Disconnect this computer from " + ServiceName + "? Its backup jobs stop running."; }
		}

		public override string AgentRegistrationRemovedMessage
		{
			get { return "This computer is disconnected from " + ServiceName + "."; }
		}

		public override string ConnectedCloseMessage
		{
			get { return ProductName + " goes on running backups in the background."; }
		}

		public override string RegistrationCancelledMessage
		{
			get { return "The connection was cancelled."; }
		}

		public override string RegisteredMainSubText
		{
			get { return "Manage backup jobs in your " + ServiceName + " account."; }
		}

		public override string ConnectCommandText
		{
			get { return "Connect"; }
		}
	}
}
