using System;
using System.Diagnostics;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Ads;

namespace Net.Tortevik.PRINORA.Context.Model.Ads
{
	/// <summary>
	/// The product's news and offers shown in the main window (<see cref="Info"/>, read from the
	/// service), and the opening of their pages in the user's browser.
	/// </summary>
	public class AdsModel : ModelBase
	{
		private readonly AppController _controller;
		private AdsInfo _info;

		public AdsModel(AppController controller)
		{
			_controller = controller;
			RequestNavigateCommand = CommandFactory.Create(p => Navigate(p as Uri), p => p is Uri);
			LoadCommand = CommandFactory.Create(p => Load(p is bool force && force));
		}

		public AdsInfo Info
		{
			get { return _info; }
			private set
			{
				if (SetField(ref _info, value))
				{
					OnPropertyChanged(nameof(Content));
				}
			}
		}

		/// <summary>The offer's XAML to show (empty: nothing to show).</summary>
		public string Content => Info != null && Info.IsVisible ? Info.Content : null;

		/// <summary>The main window's name for <see cref="LoadCommand"/>.</summary>
		public DelegateCommand RequestAdsCommand => LoadCommand;

		/// <summary>Opens the page (a Uri parameter) in the browser.</summary>
		public DelegateCommand RequestNavigateCommand { get; }

		/// <summary>Reads the offers from the service; true as parameter makes it ask its server again.</summary>
		public DelegateCommand LoadCommand { get; }

		private void Load(bool force)
		{
			Info = _controller.ChannelHandler.RunF(s => s.GetAds(force)).GetValueOrThrow();
		}

		private static void Navigate(Uri uri)
		{
			if (uri == null || !uri.IsAbsoluteUri || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				throw new ArgumentException("Not a web address: " + uri, nameof(uri));
			}
			using (Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }))
			{
			}
		}
	}
}
