using System.Collections.Generic;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>A kind of destination the user may add to a job, as the list of kinds shows it.</summary>
	public class DestinationTypeItemModel
	{
		public DestinationTypeItemModel(DestinationType destinationType, string name, bool isEnabled = true)
		{
			DestinationType = destinationType;
			Name = name;
			IsEnabled = isEnabled;
		}

		/// <summary>Every kind of destination, as the destination type popup lists them.</summary>
		public static IList<DestinationTypeItemModel> All { get; } = new[]
		{
			new DestinationTypeItemModel(DestinationType.Folder, "Local or network folder"),
			new DestinationTypeItemModel(DestinationType.Ftp, "FTP, FTPS or SFTP server"),
			new DestinationTypeItemModel(DestinationType.AmazonS3, "Amazon S3"),
			new DestinationTypeItemModel(DestinationType.S3Compatible, "S3-compatible storage"),
			new DestinationTypeItemModel(DestinationType.Azure, "Azure Storage"),
			new DestinationTypeItemModel(DestinationType.BackBlaze, "Backblaze B2"),
			new DestinationTypeItemModel(DestinationType.Dropbox, "Dropbox"),
			new DestinationTypeItemModel(DestinationType.GoogleDrive, "Google Drive"),
			new DestinationTypeItemModel(DestinationType.OneDrive, "OneDrive"),
			new DestinationTypeItemModel(DestinationType.OneDrive4Business, "OneDrive for Business"),
			new DestinationTypeItemModel(DestinationType.Box, "Box"),
			new DestinationTypeItemModel(DestinationType.YandexDisk, "Yandex Disk"),
		};

		public DestinationType DestinationType { get; }

		public string Name { get; }

		/// <summary>False when the licence does not offer it.</summary>
		public bool IsEnabled { get; }
	}
}
