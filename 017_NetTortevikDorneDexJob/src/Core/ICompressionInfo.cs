/*
 * Describes a job's archive settings and raises change notifications: compression switch,
 * password, Xceed compression and encryption options, archive method and engine, compression
 * priority, extra command-line options and an optional maximum file size.
 */
using System.ComponentModel;
using Xceed.Compression;
using Xceed.Zip;

namespace Net.Tortevik.DorneDex.Job.Core {
	public interface ICompressionInfo : INotifyPropertyChanged {
		bool? IsCompressionEnabled{ get; set; }

		string Password{ get; set; }

		CompressionLevel CompressionLevel{ get; set; }

		EncryptionMethod EncryptionMethod{ get; set; }

		int EncryptionStrength{ get; set; }

		bool IsEncryptionEnabled{ get; set; }

		ArchiveMethod Method{ get; set; }

		ArchiveEngine Engine{ get; set; }

		CompressionPriority Priority{ get; set; }

		string CommandLineOptions{ get; set; }

        long? MaxFileSize{get;set;}
    }
}
