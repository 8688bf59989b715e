/*
 * Plain settable model for a SQL server state alert: agent, site and server names, an Offline
 * flag, a DateFrom–DateTo window with an hour count, server type strings, error detail, and
 * unsubscribe fields. Nothing ties Hours to the two dates; each is set separately.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Template
{
	public class SqlDownAlertModel
	{
		public string AgentName { get; set; }

		public bool Offline { get; set; }

		public string StatusLower { get; set; }

		public string SiteName { get; set; }

		public string SqlServerName { get; set; }

		public DateTime DateTo { get; set; }

		public DateTime DateFrom { get; set; }

		public int Hours { get; set; }

		public string AppName { get; set; }

		public string UnsubscribeString { get; set; }

		public bool AllowUnsubscribed { get; set; }

		public string SqlServerTypeName { get; set; }

		public string RelativeServerTypeString { get; set; }

		public string RelativeServerTypeString2 { get; set; }

		public string ErrorDetail { get; set; }
	}
}
