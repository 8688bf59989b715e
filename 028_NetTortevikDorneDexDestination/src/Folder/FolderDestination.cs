using System.ComponentModel;

using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
	/// <summary>
	/// Folder Destination
	/// </summary>
	public class FolderDestination : DestinationBase
	{
		/// <summary>
		/// Initializes a new instance of the FolderDestination class
		/// </summary>
		/// <param name="configuration"></param>
		public FolderDestination(IConfiguration configuration) : base(configuration)
		{
			// The handler is static and gets the destination from the sender, so the subscription
			// keeps no extra reference.
			PropertyChanged += OnPropertyChanged;
		}

		/// <summary>
		/// Gets the name of the Folder Destination
		/// </summary>
		public override string Name
		{
			get
			{
				return Strings.Wc_FolderDestinationName;
			}
		}

		/// <summary>
		/// Gets a value indicating the features of Folder Destination
		/// </summary>
		public override DestinationFeatureEnum Features
		{
			get
			{
				return
					DestinationFeatureEnum.SearchByMask;
			}
		}

		/// <summary>
		/// Creates a Folder Connection
		/// </summary>
		/// <returns></returns>
		protected override IConnection DoCreateConnection()
		{
			return new FolderConnection(this);
		}

		/// <summary>
		/// Creates a Folder FileHandler
		/// </summary>
		/// <returns></returns>
		protected override IFileHandler DoCreateFileHandler()
		{
			return new FolderFileHandler(this);
		}

		/// <summary>
		/// Creates a Folder Test
		/// </summary>
		/// <returns></returns>
		protected override ITest DoCreateTest()
		{
			return new FolderTest(this);
		}

		private static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Whenever job destination info is assigned, its Path is copied from the configuration
			// so both report the same folder; info of any other type is left untouched.
			if(e.PropertyName == nameof(JobDestinationInfo))
			{
				FolderDestination destination = sender as FolderDestination;
				
				FolderJobDestinationInfo folderJobDestinationInfo = destination.JobDestinationInfo as FolderJobDestinationInfo;
				if(folderJobDestinationInfo != null)
				{
					FolderConfiguration config = destination.Configuration as FolderConfiguration;
					folderJobDestinationInfo.Path = config.Path;
				}
			}
		}
	}
}
