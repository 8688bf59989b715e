using System;
using System.Globalization;
using System.Threading;
using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// The default product provider: SQLBackupAndFTP by Tortevik.NET, whose service is DorneDex.
	/// Its parts are made on first use (the images need WPF, which only the desktop apps load).
	/// </summary>
	public class ProductProvider : ProductProviderBase
	{
		private readonly Lazy<IProductInfo> _productInfo;

		private readonly Lazy<IProductMessages> _productMessages;

		private readonly Lazy<IProductImages> _productImages;

		private readonly Lazy<ICommunicationInfo> _communicationInfo;

		private readonly Lazy<IEnvironmentInfo> _environmentInfo;

		private readonly Lazy<IProductInstallationActions> _productInstallationActions;

		private CultureInfo _currentUiCulture;

		public ProductProvider()
			: this(ProviderSettings.Load(ProviderSettings.DefaultFilePath))
		{
		}

		public ProductProvider(ProviderSettings settings)
		{
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_productInfo = new Lazy<IProductInfo>(() => new DorneDexProductInfo(this));
			_productMessages = new Lazy<IProductMessages>(() => new DorneDexProductMessages(this));
			_productImages = new Lazy<IProductImages>(CreateProductImages);
			_communicationInfo = new Lazy<ICommunicationInfo>(() => new DorneDexCommunicationInfo(this));
			_environmentInfo = new Lazy<IEnvironmentInfo>(() => new DorneDexEnvironmentInfo(this));
			_productInstallationActions = new Lazy<IProductInstallationActions>(() => new ProductInstallationBaseActions(this));
		}

		public ProviderSettings Settings { get; }

		public override IProductInfo ProductInfo
		{
			get { return _productInfo.Value; }
		}

		public override IProductMessages ProductMessages
		{
			get { return _productMessages.Value; }
		}

		public override IProductImages ProductImages
		{
			get { return _productImages.Value; }
		}

		public override ICommunicationInfo CommunicationInfo
		{
			get { return _communicationInfo.Value; }
		}

		public override IEnvironmentInfo EnvironmentInfo
		{
			get { return _environmentInfo.Value; }
		}

		public override IProductInstallationActions ProductInstallationActions
		{
			get { return _productInstallationActions.Value; }
		}

		/// <summary>
		/// The culture of the product's texts; setting it also sets the current thread's UI culture.
		/// </summary>
		public override CultureInfo CurrentUiCulture
		{
			get { return _currentUiCulture ?? CultureInfo.CurrentUICulture; }
			set
			{
				_currentUiCulture = value;
				if (value != null)
				{
					Thread.CurrentThread.CurrentUICulture = value;
				}
			}
		}

		// Kept out of the constructor's lambdas, so that WPF's assemblies load only when the
		// images are asked for.
		private IProductImages CreateProductImages()
		{
			return new DorneDexProductImages(this);
		}
	}
}
