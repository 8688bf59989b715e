using System.Collections.Generic;
using Net.Tortevik.PRINORA.Context.Model.Common;
using ContractCompressionInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionInfo;
using ContractCompressionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
using ContractEncryptionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionMethod;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Compression
{
	/// <summary>
	/// A job's compression and encryption as the job page edits them: how hard it compresses
	/// (none, normal, Max with 7-Zip), whether the archive is encrypted, how, and with which
	/// password. What the page does not edit (level, priority, parts...) is sent back as loaded.
	/// </summary>
	public class CompressionInfoModel : ModelBase
	{
		private readonly ContractCompressionInfo _info;
		private EnumModel<CompressionMethod> _compressionMethod;
		private bool _isEncryptionEnabled;
		private EnumModel<ContractEncryptionMethod> _encryptionMethod;
		private string _password;

		public CompressionInfoModel(CompressionMethod method = Compression.CompressionMethod.Normal)
		{
			_compressionMethod = EnumModel<CompressionMethod>.GetInstanse(method);
			_encryptionMethod = EnumModel<ContractEncryptionMethod>.GetInstanse(ContractEncryptionMethod.Aes256);
		}

		private CompressionInfoModel(ContractCompressionInfo info)
			: this(ToMethod(info))
		{
			_info = info;
			if (info != null)
			{
				_isEncryptionEnabled = info.IsEncryptionEnabled;
				_encryptionMethod = EnumModel<ContractEncryptionMethod>.GetInstanse(info.EncryptionMethod);
				_password = info.Password;
			}
		}

		public IList<EnumModel<CompressionMethod>> CompressionMethods => EnumModel<CompressionMethod>.GetAll();

		public EnumModel<CompressionMethod> CompressionMethod
		{
			get { return _compressionMethod; }
			set { SetField(ref _compressionMethod, value ?? EnumModel<CompressionMethod>.GetInstanse(Compression.CompressionMethod.Normal)); }
		}

		public bool IsEncryptionEnabled
		{
			get { return _isEncryptionEnabled; }
			set { SetField(ref _isEncryptionEnabled, value); }
		}

		public IList<EnumModel<ContractEncryptionMethod>> EncryptionMethods => EnumModel<ContractEncryptionMethod>.GetAll();

		public EnumModel<ContractEncryptionMethod> EncryptionMethod
		{
			get { return _encryptionMethod; }
			set { SetField(ref _encryptionMethod, value ?? EnumModel<ContractEncryptionMethod>.GetInstanse(ContractEncryptionMethod.Aes256)); }
		}

		/// <summary>The archive's password (set in the encryption password window).</summary>
		public string Password
		{
			get { return _password; }
			set { SetField(ref _password, value); }
		}

		/// <summary>No compression when it is off, Max with 7-Zip's archive (the service answers it as Program), else Normal.</summary>
		public static CompressionMethod ToMethod(ContractCompressionInfo info)
		{
			if (info == null || !info.Enabled)
			{
				return info == null ? Compression.CompressionMethod.Normal : Compression.CompressionMethod.None;
			}
			return Is7Zip(info.CompressionMethod) ? Compression.CompressionMethod.Max : Compression.CompressionMethod.Normal;
		}

		private static bool Is7Zip(ContractCompressionMethod method)
		{
			return method == ContractCompressionMethod.SevenZip || method == ContractCompressionMethod.Program
				|| method == ContractCompressionMethod.Lzma || method == ContractCompressionMethod.Lzma2;
		}

		public static CompressionInfoModel FromContract(ContractCompressionInfo info)
		{
			return new CompressionInfoModel(info);
		}

		/// <summary>
		/// The loaded compression with the page's edits (null when the service gave none): Max packs
		/// by 7-Zip, Normal by the loaded zip engine (the product's own after 7-Zip).
		/// </summary>
		public ContractCompressionInfo ToContract()
		{
			if (_info == null)
			{
				return null;
			}
			var method = CompressionMethod.Value;
			return new ContractCompressionInfo
			{
				Enabled = method != Compression.CompressionMethod.None,
				CompressionMethod = method == Compression.CompressionMethod.Max ? ContractCompressionMethod.SevenZip
					: Is7Zip(_info.CompressionMethod) ? ContractCompressionMethod.Tortevik : _info.CompressionMethod,
				CompressionLevel = _info.CompressionLevel,
				CompressionPriority = _info.CompressionPriority,
				CommandLine = _info.CommandLine,
				MaxFileSize = _info.MaxFileSize,
				IsEncryptionEnabled = IsEncryptionEnabled,
				EncryptionMethod = EncryptionMethod.Value,
				EncryptionStrength = _info.EncryptionStrength,
				Password = Password
			};
		}
	}
}
