using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.Controllers;
using PRINORA.Channel.Contract.DataContract.Update;

namespace Net.Tortevik.PRINORA.Context.Model.CommonSettings
{
	/// <summary>
	/// The update window's model: asks the service for a newer version
	/// (<see cref="CheckUpdateCommand"/>) and has it update now (<see cref="UpdateNowCommand"/>,
	/// through the update controller, which tells the main window first).
	/// </summary>
	public class UpdateCheckModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private readonly UpdateController _controller;
		private UpdateInfo _info;

		public UpdateCheckModel(UpdateController controller, DesktopChannelHandler channel = null)
		{
			_controller = controller;
			_channel = channel;
			CheckUpdateCommand = CommandFactory.Create(p => Info = Channel.RunF(s => s.CheckUpdate()).GetValueOrThrow());
			UpdateNowCommand = CommandFactory.Create(p => _controller.Update(p is bool kill && kill), p => IsNewer);
		}

		public UpdateInfo Info
		{
			get { return _info; }
			private set
			{
				if (SetField(ref _info, value))
				{
					OnPropertyChanged(nameof(IsNewer));
				}
			}
		}

		/// <summary>The service offers a version to update to, newer than the one running.</summary>
		public bool IsNewer => Info?.MaxVersion != null && new System.Version(Info.MaxVersion.MajorVersion, Info.MaxVersion.MinorVersion, Info.MaxVersion.PatchVersion, Info.MaxVersion.RevisionVersion) > typeof(UpdateCheckModel).Assembly.GetName().Version;

		public DelegateCommand CheckUpdateCommand { get; }

		/// <summary>Updates now (true as parameter: close the other apps first).</summary>
		public DelegateCommand UpdateNowCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;
	}
}
