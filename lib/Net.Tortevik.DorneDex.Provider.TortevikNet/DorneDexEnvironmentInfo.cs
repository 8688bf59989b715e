using System;
using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// The names the watchdog expects by default: service "SQLBackupAndFTP Client Service",
	/// shown as "SQLBackupAndFTP (SQL Server backup)".
	/// </summary>
	public class DorneDexEnvironmentInfo : EnvironmentInfoBase
	{
		private static readonly Guid DorneDexAppGuid = new Guid("5b0e5a7c-3d2f-4c1e-9a6b-7f2d8c41e0a3");

		private readonly ProviderSettings _settings;

		public DorneDexEnvironmentInfo(ProductProvider productProvider)
			: base(productProvider)
		{
			_settings = productProvider.Settings;
		}

		public override ApplicationType ApplicationType
		{
			get { return ApplicationType.DorneDexJobAgent; }
		}

		public override string AppName
		{
			get { return _settings.Get("AppName", "SQLBackupAndFTP"); }
		}

		public override Guid AppGuid
		{
			get { return DorneDexAppGuid; }
		}

		public override string NtServiceName
		{
			get { return _settings.Get("ServiceName", "SQLBackupAndFTP Client Service"); }
		}

		public override string MainApplicationFileName
		{
			get { return "SQLBackupAndFTP.exe"; }
		}

		/// <summary>
		/// Whether the service works on its own, without the web service (setting IsServiceLocal,
		/// "true" unless set otherwise): the service's console start takes no arguments, so this
		/// is where a local or a network agent is chosen.
		/// </summary>
		public override bool IsServiceLocal
		{
			get { return !string.Equals(_settings.Get("IsServiceLocal", "true"), "false", StringComparison.OrdinalIgnoreCase); }
		}

		public override string EventLogSource
		{
			get { return "SQLBackupAndFTP"; }
		}
	}
}
