using Net.Tortevik.PRINORA.Context.Model.Common;
using ContractCompressionInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionInfo;
using ContractCompressionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Compression
{
	/// <summary>A job's compression as the job page reads it.</summary>
	public class CompressionInfoModel : ModelBase
	{
		public CompressionInfoModel(CompressionMethod method = Compression.CompressionMethod.Normal)
		{
			CompressionMethod = EnumModel<CompressionMethod>.GetInstanse(method);
		}

		public EnumModel<CompressionMethod> CompressionMethod { get; }

		/// <summary>No compression when it is off, Max with 7-Zip, else Normal.</summary>
		public static CompressionMethod ToMethod(ContractCompressionInfo info)
		{
			if (info == null || !info.Enabled)
			{
				return info == null ? Compression.CompressionMethod.Normal : Compression.CompressionMethod.None;
			}
			return info.CompressionMethod == ContractCompressionMethod.SevenZip ? Compression.CompressionMethod.Max : Compression.CompressionMethod.Normal;
		}

		public static CompressionInfoModel FromContract(ContractCompressionInfo info)
		{
			return new CompressionInfoModel(ToMethod(info));
		}
	}
}
