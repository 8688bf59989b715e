using System;
using System.IO;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.State
{
    /// <summary>
    /// The service's persisted states, one XML file each in the "States" folder of the settings
    /// path. Each manager loads its file on first use.
    /// </summary>
    public class ServicesStates
    {
        public const string FolderName = "States";

        public ServicesStates(ServiceContext serviceContext)
            : this(Path.Combine(ProductProvider.EnvironmentInfo.GetSettingsPath(), FolderName))
        {
            // Only this constructor sets ServiceContext; the folder-only constructor leaves it
            // null.
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        public ServicesStates(string folder)
        {
            Folder = folder ?? throw new ArgumentNullException(nameof(folder));
            // This only creates the managers. Each file is read on the first StateObject access.
            PrinoraLicenseStateManager = Create<PrinoraLicenseState>();
            PrinoraLogStateManager = Create<PrinoraLogState>();
            PrinoraAgentSettingsStateManager = Create<PrinoraAgentSettingsState>();
            PrinoraAgentPermissionManager = Create<PrinoraAgentPermission>();
            MaintanenseState = Create<MaintenanceState>();
            DorneDexLogStateManager = Create<DorneDexLogState>();
            ProtectionState = Create<AppProtectionState>();
            SecurityState = Create<AppSecurityState>();
            GeneralState = Create<AppGeneralState>();
            // The auth state follows the same "<name>.xml" pattern in the same folder, but with
            // its own manager type.
            ServerAuthStateManager = new ServerAuthStateManager(Path.Combine(Folder, nameof(ServerAuthState) + ".xml"));
        }

        public ServiceContext ServiceContext { get; }

        public string Folder { get; }

        public StateManager<PrinoraLicenseState> PrinoraLicenseStateManager { get; }

        public StateManager<PrinoraLogState> PrinoraLogStateManager { get; }

        public StateManager<PrinoraAgentSettingsState> PrinoraAgentSettingsStateManager { get; }

        public StateManager<PrinoraAgentPermission> PrinoraAgentPermissionManager { get; }

        public StateManager<MaintenanceState> MaintanenseState { get; }

        public StateManager<DorneDexLogState> DorneDexLogStateManager { get; }

        public StateManager<AppProtectionState> ProtectionState { get; }

        public StateManager<AppSecurityState> SecurityState { get; }

        public StateManager<AppGeneralState> GeneralState { get; }

        public ServerAuthStateManager ServerAuthStateManager { get; }

        /// <summary>
        /// The file name is the type's name; MaintenanceState maps to States\MaintenanceState.xml.
        /// Renaming a state class therefore changes its file.
        /// </summary>
        private StateManager<T> Create<T>() where T : BaseState => new StateManager<T>(Path.Combine(Folder, typeof(T).Name + ".xml"));
    }
}
