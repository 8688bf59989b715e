/*
 * Supplies the product's user-facing texts: status lines for connected, disconnected and offline
 * states, descriptions for each stage of loading, updating and removal, and registration prompts
 * and confirmations, with a ProductProvider link back to the owning provider.
 */
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Provider.Business
{
    public interface IProductMessages
    {
        /// <summary>
        /// The version string comes in as an argument rather than from a property, so each call can
        /// show a different version.
        /// </summary>
        string MainTextConnected(string version);
        string MainTextNotConnected(string version);
        string MainTextOffline { get; }
        string SecretKeyObtainMessage { get; }
        string AgentNameInfoMessage { get; }
        string ConnectedSuccessMessage { get; }
        string MainDescriptionWelcome { get; }
        string MainDescriptionProgress { get; }
        string MainDescriptionRegistered { get; }
        string MainDescriptionLoading { get; }
        string MainDescriptionUpdating { get; }
        string MainDescriptionUpdateCancelled { get; }
        string MainDescriptionUpdateError { get; }
        string MainDescriptionRemoving { get; }
        string MainDescriptionNtServiceOffline { get; }

        /// <summary>
        /// Only the agent name is required; callers may omit the location and the extra parameters,
        /// which then arrive as null.
        /// </summary>
        string GetAgentRegisteredMessage(string agentName, string location = null, Dictionary<string, string> parameters = null);

        string RegistrationRemovingConfirmation { get; }
        string AgentRegistrationRemovedMessage { get; }
        string ConnectedCloseMessage { get; }
        string RegistrationCancelledMessage { get; }
        string RegisteredMainSubText { get; }
        string UpdateServiceMessage(string messageText);
        string ConnectCommandText { get; }
        string MyDashboardLabel { get; }
        IProductProvider ProductProvider { get; }
    }
}
