/*
 * Converts account-content records into the local Defs.Model types. An agent record becomes an
 * AgentInfo with a nested identificator, account and optional profile, and a private-label record
 * becomes a PrivateLabelInfo that holds only SiteHome.
 */
using System;
using ClientAccountContent = Net.Tortevik.DorneDex.Defs.AccountContent;
using ServiceAccountContent = Net.Tortevik.DorneDex.Web.Client.AccountContent;
using LocalData = Net.Tortevik.DorneDex.Defs.Model;
using ServiceData = Net.Tortevik.DorneDex.Web.Client.AccountContent;

namespace Net.Tortevik.DorneDex.Web.Client.Model.Ext
{
	public static class AgentInfoExt
	{
		public static LocalData.AgentInfo ToLocalData(this ClientAccountContent.AgentInfo info)
		{
			// Null in, null out, so callers can map optional records without a check.
			if (info == null) return null;

			// A null ConnectionInfo gives a null AccessToken, a missing profile stays null, and a
			// null CollectDataOnlyForDatabasesFromBackupJobs becomes false.
			var localInfo = new LocalData.AgentInfo
			{
				Identificator = new LocalData.AgentIdentificator (info.AgentId, info.AgentKey, null, info.AgentName, info.IsActive)
				{
					AccountInfo = new LocalData.AccountInfo(info.AccountName),
					AccessToken = info.ConnectionInfo?.AccessToken
				},
				IsActive = info.IsActive,
				Profile = info.Profile == null
					? null
					: new LocalData.AgentProfile
					{
						Version = info.Profile.Version,
						WorkingDir = info.Profile.WorkingDir,
						IsActiveMonitoring = info.Profile.IsActiveMonitoring,
						IsActiveMonitoringConnection = info.Profile.IsActiveMonitoringConnection,
						CollectDataOnlyForDatabasesFromBackupJobs = info.Profile.CollectDataOnlyForDatabasesFromBackupJobs ?? false,
					},
				PrivateLabel = info.PrivateLabel,
			};

			return localInfo;
		}

		public static LocalData.PrivateLabelInfo ToLocalData(this ServiceData.PrivateLabelInfo info)
		{
			return new LocalData.PrivateLabelInfo
			{
				SiteHome = info.SiteHome
			};
		}
	}
}
