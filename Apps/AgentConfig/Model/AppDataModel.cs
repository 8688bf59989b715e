namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// The application's data, held as the "AppDataModel" resource of App.xaml.
	/// </summary>
	public class AppDataModel : NotifyModel
	{
		private ApplicationStatus _status;

		public AppDataModel()
		{
			Settings = new AgentSettings();
		}

		public ApplicationStatus Status
		{
			get { return _status; }
			set { Set(ref _status, value); }
		}

		public AgentSettings Settings { get; }
	}
}
