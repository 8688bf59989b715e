namespace Net.Tortevik.DorneDex.Provider.Business
{
	public abstract class CommunicationInfoBase : ICommunicationInfo
	{
		/// <summary>
		/// Backing caches, one per location or endpoint getter; null means not yet built, and the
		/// getter fills its field on first read through ??.
		/// </summary>
		private string _configurationServiceLocation;

		private string _configurationServiceEndpoint;

		private string _accountContentServiceLocation;

		private string _accountContentServiceEndpoint;

		private string _clientContentServiceLocation;

		private string _clientContentServiceEndpoint;

		private string _clientTraceServiceLocation;

		private string _clientTraceServiceEndpoint;

		private string _traceServiceLocation;

		private string _traceServiceEndpoint;

		private string _downloadTraceServiceLocation;

		private string _downloadTraceServiceEndpoint;

		private string _backupLogServiceLocation;

		private string _backupLogServiceEndpoint;

		private string _restoreTraceServiceLocation;

		private string _restoreTraceServiceEndpoint;

		private string _oAuth2SourceServiceLocation;

		private string _oAuth2SourceServiceEndpoint;

		private string _serviceProcessLocation;

		private string _serviceProcessEndpoint;

		private string _desktopChannelEndPoint;

		private string _desktopChannelLocation;

		private const string ServiceAddressUrlFormat = "{0}/{1}";

		public abstract string ProducerUriSegmentName { get; }

		/// <summary>
		/// Product part, placed after "/net/" in locations and after the producer segment in
		/// endpoint names.
		/// </summary>
		public abstract string ProductUriSegmentName { get; }

		/// <summary>
		/// Set once by the constructor; none of the getters in this class read it.
		/// </summary>
		public IProductProvider ProductProvider { get; }

		public virtual string ConfigurationServiceLocation
		{
			get
			{
				return this._configurationServiceLocation ?? (this._configurationServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/Config");
			}
		}

		public virtual string ConfigurationServiceEndpoint
		{
			get
			{
				// With P and Q the first read stores Net.P.Q.Config.
				return this._configurationServiceEndpoint ?? (this._configurationServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".Config"));
			}
		}

		public string ConfigurationServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.ConfigurationServiceLocation, this.ConfigurationServiceEndpoint);
			}
		}

		/// <summary>
		/// The account-content location, endpoint and address are not virtual, so a subclass cannot
		/// replace them the way it can most other services.
		/// </summary>
		public string AccountContentServiceLocation
		{
			get
			{
				return this._accountContentServiceLocation ?? (this._accountContentServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/AccountContent");
			}
		}

		public string AccountContentServiceEndpoint
		{
			get
			{
				return this._accountContentServiceEndpoint ?? (this._accountContentServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".ClientContent"));
			}
		}

		public string AccountContentServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.AccountContentServiceLocation, this.AccountContentServiceEndpoint);
			}
		}

		public virtual string ClientContentServiceLocation
		{
			get
			{
				return this._clientContentServiceLocation ?? (this._clientContentServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/ClientContent");
			}
		}

		public virtual string ClientContentServiceEndpoint
		{
			get
			{
				return this._clientContentServiceEndpoint ?? (this._clientContentServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".ClientContent"));
			}
		}

		public string ClientContentServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.ClientContentServiceLocation, this.ClientContentServiceEndpoint);
			}
		}

		public virtual string ClientTraceServiceLocation
		{
			get
			{
				return this._clientTraceServiceLocation ?? (this._clientTraceServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/ClientTrace");
			}
		}

		public virtual string ClientTraceServiceEndpoint
		{
			get
			{
				return this._clientTraceServiceEndpoint ?? (this._clientTraceServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".ClientTrace"));
			}
		}

		public string ClientTraceServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.ClientTraceServiceLocation, this.ClientTraceServiceEndpoint);
			}
		}

		public virtual string TraceServiceLocation
		{
			get
			{
				return this._traceServiceLocation ?? (this._traceServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/Trace");
			}
		}

		public virtual string TraceServiceEndpoint
		{
			get
			{
				return this._traceServiceEndpoint ?? (this._traceServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".Trace"));
			}
		}

		public string TraceServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.TraceServiceLocation, this.TraceServiceEndpoint);
			}
		}

		public virtual string DownloadTraceServiceLocation
		{
			get
			{
				return this._downloadTraceServiceLocation ?? (this._downloadTraceServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/Download");
			}
		}

		public virtual string DownloadTraceServiceEndpoint
		{
			get
			{
				return this._downloadTraceServiceEndpoint ?? (this._downloadTraceServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".Download"));
			}
		}

		public string DownloadTraceServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.DownloadTraceServiceLocation, this.DownloadTraceServiceEndpoint);
			}
		}

		public virtual string BackupLogServiceLocation
		{
			get
			{
				return this._backupLogServiceLocation ?? (this._backupLogServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/BackupLog");
			}
		}

		public virtual string BackupLogServiceEndpoint
		{
			get
			{
				return this._backupLogServiceEndpoint ?? (this._backupLogServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".BackupLog"));
			}
		}

		public string BackupLogServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.BackupLogServiceLocation, this.BackupLogServiceEndpoint);
			}
		}

		public virtual string RestoreTraceServiceLocation
		{
			get
			{
				return this._restoreTraceServiceLocation ?? (this._restoreTraceServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/RestoreTrace");
			}
		}

		public virtual string RestoreTraceServiceEndpoint
		{
			get
			{
				return this._restoreTraceServiceEndpoint ?? (this._restoreTraceServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".RestoreTrace"));
			}
		}

		public string RestoreTraceServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.RestoreTraceServiceLocation, this.RestoreTraceServiceEndpoint);
			}
		}

		public virtual string OAuth2SourceServiceLocation
		{
			get
			{
				// This path alone adds an "/tortevik" segment between producer and "/net/", so it
				// does not follow the pattern of the other locations.
				return this._oAuth2SourceServiceLocation ?? (this._oAuth2SourceServiceLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/tortevik/net/" + this.ProductUriSegmentName + "/OAuth2Service");
			}
		}

		public virtual string OAuth2SourceServiceEndpoint
		{
			get
			{
				return this._oAuth2SourceServiceEndpoint ?? (this._oAuth2SourceServiceEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".OAuth2Service"));
			}
		}

		public string OAuth2SourceServiceAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.OAuth2SourceServiceLocation, this.OAuth2SourceServiceEndpoint);
			}
		}

		public virtual string ServiceProcessLocation
		{
			get
			{
				// Ends in /ServiceProcess and, like most locations here, can be overridden by a
				// subclass.
				return this._serviceProcessLocation ?? (this._serviceProcessLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/ServiceProcess");
			}
		}

		public virtual string ServiceProcessEndpoint
		{
			get
			{
				return this._serviceProcessEndpoint ?? (this._serviceProcessEndpoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".ServiceProcess"));
			}
		}

		public string ServiceProcessAddress
		{
			get
			{
				return string.Format("{0}/{1}", this.ServiceProcessLocation, this.ServiceProcessEndpoint);
			}
		}

		/// <summary>
		/// The desktop-channel members are not virtual. The EndPoint spelling is also used in
		/// ICommunicationInfo, so a rename has to change both.
		/// </summary>
		public string DesktopChannelEndPoint
		{
			get
			{
				return this._desktopChannelEndPoint ?? (this._desktopChannelEndPoint = string.Concat("Net.", this.ProducerUriSegmentName, ".", this.ProductUriSegmentName, ".DesktopChannel"));
			}
		}

		public string DesktopChannelLocation
		{
			get
			{
				return this._desktopChannelLocation ?? (this._desktopChannelLocation = "net.pipe://localhost/" + this.ProducerUriSegmentName + "/net/" + this.ProductUriSegmentName + "/DesktopChannel");
			}
		}

		public string DesktopChannelAddress
		{
			get
			{
				// Joins location and endpoint in the same way as the other addresses, and like
				// them is rebuilt on every read.
				return string.Format("{0}/{1}", this.DesktopChannelLocation, this.DesktopChannelEndPoint);
			}
		}

		/// <summary>
		/// Protected, so only derived types construct this class; the provider is stored as given.
		/// </summary>
		protected CommunicationInfoBase(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}
	}
}
