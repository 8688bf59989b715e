using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.DorneDex.Web.Client.Model
{
	/// <summary>
	/// Creates the clients of the product's web service. Every client talks SOAP over HTTP(S) to
	/// "{ServiceAddress}/{Service}.svc"; ServiceAddress comes from the product provider's settings
	/// (the service home page) unless it is set here.
	/// </summary>
	public static class ServiceProvider
	{
		private const string ServicePathFormat = "{0}/{1}.svc";
		/// <summary>
		/// 64 MiB is 67,108,864 bytes. It serves as both the message cap and the reader quotas, so
		/// a message inside the cap is not rejected by a smaller default quota.
		/// </summary>
		private const int MaxMessageSize = 64 * 1024 * 1024;

		/// <summary>
		/// volatile, so a value set on one thread is seen by reads on other threads without a lock.
		/// </summary>
		private static volatile string _serviceAddress;

		/// <summary>
		/// Base address of the web service; null falls back to the product's service home page.
		/// </summary>
		public static string ServiceAddress
		{
			// Read on every client creation, so setting it back to null returns all later clients
			// to the provider's home page.
			get { return _serviceAddress ?? ProductInfo.ProductProvider.ProductInfo.ServiceHomePage; }
			set { _serviceAddress = value; }
		}

		/// <summary>
		/// Send and receive timeout of every call.
		/// </summary>
		public static TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);

		public static Uri GetServiceUri(string serviceName)
		{
			// TrimEnd prevents a double slash. A base ending in '/' plus "JobTrace" gives base +
			// "/JobTrace.svc", not "//JobTrace.svc". new Uri throws if the result is not absolute.
			return new Uri(string.Format(ServicePathFormat, ServiceAddress.TrimEnd('/'), serviceName));
		}

		private static Binding CreateBinding(Uri address)
		{
			// Security follows the scheme. BasicHttpBinding in mode None rejects an https address,
			// and Transport mode rejects http.
			var secure = string.Equals(address.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
			// Buffered transfer requires MaxBufferSize to equal MaxReceivedMessageSize, so set
			// them together. Timeout is read here, so a later change affects only new clients.
			var binding = new BasicHttpBinding(secure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
			{
				MaxReceivedMessageSize = MaxMessageSize,
				MaxBufferSize = MaxMessageSize,
				SendTimeout = Timeout,
				ReceiveTimeout = Timeout,
				OpenTimeout = Timeout,
				CloseTimeout = Timeout
			};
			// The default reader quotas are far below 64 MiB. They would reject large byte arrays
			// or strings before the message limit is reached.
			binding.ReaderQuotas.MaxArrayLength = MaxMessageSize;
			binding.ReaderQuotas.MaxStringContentLength = MaxMessageSize;
			return binding;
		}

		private static T Create<T>(string serviceName, Func<Binding, EndpointAddress, T> factory)
		{
			var uri = GetServiceUri(serviceName);
			return factory(CreateBinding(uri), new EndpointAddress(uri));
		}

		public static AccountContent.AccountContentRESTClient CreateAccountContentRESTClient()
			=> Create("AccountContent", (b, a) => new AccountContent.AccountContentRESTClient(b, a));

		public static AccountContent.AccountContentClient CreateAccountContentClient()
			=> Create("AccountContent", (b, a) => new AccountContent.AccountContentClient(b, a));

		public static BackupLog.BackupLogClient CreateBackupLogClient()
			=> Create("BackupLog", (b, a) => new BackupLog.BackupLogClient(b, a));

		public static ClientTrace.ClientTraceClient CreateClientTraceClient()
			=> Create("ClientTrace", (b, a) => new ClientTrace.ClientTraceClient(b, a));

		public static ClientContent.ClientContentClient CreateClientContentClient()
			=> Create("ClientContent", (b, a) => new ClientContent.ClientContentClient(b, a));

		public static DownloadTrace.DownloadTraceClient CreateDownloadTraceClient()
			=> Create("DownloadTrace", (b, a) => new DownloadTrace.DownloadTraceClient(b, a));

		public static JobTrace.JobTraceClient CreateJobTraceClient()
			=> Create("JobTrace", (b, a) => new JobTrace.JobTraceClient(b, a));

		public static Listener.ListenerClient CreateListenerClient()
			=> Create("Listener", (b, a) => new Listener.ListenerClient(b, a));

		public static Logging.LoggingClient CreateLoggingClient()
			=> Create("Logging", (b, a) => new Logging.LoggingClient(b, a));

		public static MonitoringDataBase.MonitoringDataBaseClient CreateMonitoringDataBaseClient()
			=> Create("MonitoringDataBase", (b, a) => new MonitoringDataBase.MonitoringDataBaseClient(b, a));

		public static MonitoringFolder.MonitoringFolderClient CreateMonitoringFolderClient()
			=> Create("MonitoringFolder", (b, a) => new MonitoringFolder.MonitoringFolderClient(b, a));

		public static Notifer.NotiferClient CreateNotiferClient()
			=> Create("Notifer", (b, a) => new Notifer.NotiferClient(b, a));

		public static OAuth2.OAuth2Client CreateOAuth2Client()
			=> Create("OAuth2", (b, a) => new OAuth2.OAuth2Client(b, a));

		public static QuickListener.QuickListenerClient CreateQuickListenerClient()
			=> Create("QuickListener", (b, a) => new QuickListener.QuickListenerClient(b, a));

		public static Receiver.ReceiverClient CreateReceiverClient()
			=> Create("Receiver", (b, a) => new Receiver.ReceiverClient(b, a));

		public static RestoreTrace.RestoreTraceClient CreateRestoreTraceClient()
			=> Create("RestoreTrace", (b, a) => new RestoreTrace.RestoreTraceClient(b, a));

		public static Sender.SenderClient CreateSender()
			=> Create("Sender", (b, a) => new Sender.SenderClient(b, a));

		public static PRINORAAccount.PrinoraAccountClient CreatePrinoraAccountClient()
			=> Create("PrinoraAccount", (b, a) => new PRINORAAccount.PrinoraAccountClient(b, a));

		public static PRINORAAds.AdsClient CreatePrinoraAdsClient()
			=> Create("PrinoraAds", (b, a) => new PRINORAAds.AdsClient(b, a));

		public static PrinoraAppError.AppErrorClient CreatePrinoraAppErrorClient()
			=> Create("PrinoraAppError", (b, a) => new PrinoraAppError.AppErrorClient(b, a));

		public static PrinoraQuickListener.PrinoraQuickListenerClient CreatePrinoraQuickListenerClient()
			=> Create("PrinoraQuickListener", (b, a) => new PrinoraQuickListener.PrinoraQuickListenerClient(b, a));
	}
}
