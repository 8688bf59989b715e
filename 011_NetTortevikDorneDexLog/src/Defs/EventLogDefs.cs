/*
 * Integer event ids grouped by area: service-level events from 1 to 11, jobs at 100, destinations
 * at 200, SQL jobs from 1001, updates from 2001, downloads at 3001, restores from 4001 and fatal
 * or repair events from 10001. Being consts, they are copied into calling assemblies at build
 * time, so a changed value reaches callers only after a rebuild.
 */
using System.ServiceModel;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Log.Defs {
	public static class EventLogDefs {
		/// <summary>
		/// Service-level ids run 1 to 11 with 9 unused.
		/// </summary>
		public const int ErrorEventId = 1;
		public const int ServiceInitializationEventId = 2;

		public const int BeginIntensiveModeEventId = 3;
		public const int EndIntensiveModeEventId = 4;
		public const int MessageListenerConnectionFixedEventId = 5;
		public const int ClientDisconnecedEventId = 6;
		public const int ClientConnectedEventId = 7;
		public const int CliErrorEventId = 8;
		public const int MessageQueueEventId = 10;
        public const int ServiceProxyConnectionEventId = 11;

		public const int SaveJobEventId = 100;
		public const int DeleteJobEventId = 101;

		public const int SaveDestinationEventId = 200;
		public const int DeleteDestinationEventId = 201;

		public const int SqlJobStartEventId = 1001;
		public const int SqlJobSkipEventId = 1002;

        public const int SqlJobFinishedSuccess = 1050;
        public const int SqlJobFinishedFailed = 1051;
        public const int SqlJobFiledSendMessage = 1052;
        public const int SqlJobFinishLostJob = 1052;
        public const int SqlJobStartFaled = 1053;

        public const int UpdateDownloadingEventId = 2001;
        public const int UpdateReadyToInstallEventId = 2002;
        public const int UpdateInstallingEventId = 2003;
        public const int UpdateSuccessfulEventId = 2004;
        public const int UpdateStatusWarningEventId = 2005;
        public const int ForceUpdateEventId = 2006;

        public const int DownloadBackupObjectEventId = 3001;

        public const int RestoreDatabaseEventId = 4001;
        public const int RestoreDatabaseFromMediaEventId = 4002;
        public const int CopyBackupFileToRestoreEventId = 4003;
        public const int RestoreFolderEventId = 4004;

        /// <summary>
        /// All values here fall within 0 to 65535, the range System.Diagnostics.EventLog accepts
        /// for an event id.
        /// </summary>
        public const int FatalErrorEventId = 10001;
        public const int RepairWindowsServiceEventId = 10002;
        public const int ErrorRegistryApplication = 10003;

    }
}
