using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Destination;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>
	/// What every kind of destination of a job has: the job, the destination's id once saved, its
	/// place in the job's list and name, the job's folder and keeping rules of it, and whether its
	/// advanced settings are the defaults.
	/// </summary>
	public abstract class BaseJobDestinationSettingsModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private string _configurationName = string.Empty;
		private bool _isDefaultAdvancedSetting = true;

		protected BaseJobDestinationSettingsModel(int? jobId, DesktopChannelHandler channel)
		{
			JobId = jobId;
			_channel = channel;
		}

		public int? JobId { get; }

		public int? DestinationId { get; set; }

		public int Ord { get; set; }

		/// <summary>The job's folder and keeping rules of this destination (the service's settings, as they came).</summary>
		public JobDestinationSettings JobDestinationSettings { get; set; } = new JobDestinationSettings();

		public string ConfigurationName
		{
			get { return _configurationName; }
			set { SetField(ref _configurationName, value ?? string.Empty); }
		}

		public bool IsDefaultAdvancedSetting
		{
			get { return _isDefaultAdvancedSetting; }
			set { SetField(ref _isDefaultAdvancedSetting, value); }
		}

		protected DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		/// <summary>What keeps the destination from being used, or null.</summary>
		public abstract string Validate();
	}
}
