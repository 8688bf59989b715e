using System;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using ContractBackupType = PRINORA.Channel.Contract.DataContract.BackupType;
using MetaBackupType = Tortevik.SqlServerMeta.BackupType;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email
{
	/// <summary>
	/// A job's mail: whether it is sent, the addresses told of a success and of a failure
	/// (separated by commas or semicolons), after which kinds of backup a success is told, and
	/// how the mail goes out (<see cref="EmailAdvancedSettings"/>).
	/// </summary>
	public class EmailInfoModel : ModelBase
	{
		/// <summary>
		/// Address lists are split on commas and on semicolons.
		/// </summary>
		private static readonly char[] Separators = { ',', ';' };

		private readonly DesktopChannelHandler _channel;
		/// <summary>
		/// _loaded keeps the fields this model doesn't edit (BackupTypes, JobRunsTooLongAlert) so
		/// that ToContract can pass them back. A new model starts from an empty EmailInfo.
		/// </summary>
		private EmailInfo _loaded = new EmailInfo();
		private bool _enabled;
		private string _success;
		private string _failure;
		private EmailAdvancedSettingsModel _emailAdvancedSettings;

		public EmailInfoModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			EmailAdvancedSettings = new EmailAdvancedSettingsModel(channel);
			// All four kinds start selected, so a new mail reports success after every kind of
			// backup.
			foreach (var type in new[] { MetaBackupType.Full, MetaBackupType.Diff, MetaBackupType.TranLog, MetaBackupType.Inc })
			{
				SuccessBackupTypes.Add(new EnumSelectModel<MetaBackupType>(type, true));
			}
		}

		/// <summary>The job the mail belongs to (null: not saved yet).</summary>
		public int? JobId { get; set; }

		public bool IsEnabled
		{
			get { return _enabled; }
			set { SetField(ref _enabled, value); }
		}

		public string Success
		{
			get { return _success; }
			set { SetField(ref _success, value); }
		}

		public string Failure
		{
			get { return _failure; }
			set { SetField(ref _failure, value); }
		}

		public ObservableCollection<EnumSelectModel<MetaBackupType>> SuccessBackupTypes { get; } = new ObservableCollection<EnumSelectModel<MetaBackupType>>();

		public EmailAdvancedSettingsModel EmailAdvancedSettings
		{
			get { return _emailAdvancedSettings; }
			set
			{
				// Null gives fresh settings. Either way the settings point back here, so their
				// test mail goes to these addresses.
				var settings = value ?? new EmailAdvancedSettingsModel(_channel);
				settings.EmailInfo = this;
				SetField(ref _emailAdvancedSettings, settings);
			}
		}

		public bool HasAddresses => Addresses(Success).Length + Addresses(Failure).Length > 0;

		public static string[] Addresses(string list)
		{
			return (list ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
		}

		/// <summary>The first address of the lists that is not one (null: all are).</summary>
		public string FirstWrongAddress()
		{
			return Addresses(Success).Concat(Addresses(Failure)).FirstOrDefault(x => !EmailAdvancedSettingsModel.IsAddress(x));
		}

		/// <summary>The job's mail as the service takes it, with the settings given (null: the job's).</summary>
		public EmailInfo ToContract(EmailAdvancedSettingsModel settings = null)
		{
			// Lists are saved normalized, trimmed and joined by commas, whatever separators were
			// typed.
			return new EmailInfo
			{
				Enabled = IsEnabled,
				Success = string.Join(",", Addresses(Success)),
				Failure = string.Join(",", Addresses(Failure)),
				SuccessBackupTypes = SuccessBackupTypes.Where(x => x.IsSelected).Select(x => ToContract(x.Value)).ToArray(),
				BackupTypes = _loaded.BackupTypes,
				JobRunsTooLongAlert = _loaded.JobRunsTooLongAlert,
				EmailAdvancedSettingsInfo = (settings ?? EmailAdvancedSettings).ToContract()
			};
		}

		public static EmailInfoModel FromContract(EmailInfo info, int? jobId, DesktopChannelHandler channel = null)
		{
			var model = new EmailInfoModel(channel) { JobId = jobId };
			if (info != null)
			{
				model._loaded = info;
				model._enabled = info.Enabled;
				model._success = info.Success;
				model._failure = info.Failure;
				// When the stored list is null, every kind stays selected.
				if (info.SuccessBackupTypes != null)
				{
					foreach (var item in model.SuccessBackupTypes)
					{
						item.IsSelected = info.SuccessBackupTypes.Contains(ToContract(item.Value));
					}
				}
				// This goes through the setter so the settings link back to this model. A null
				// EmailAdvancedSettingsInfo still yields default settings.
				model.EmailAdvancedSettings = EmailAdvancedSettingsModel.FromContract(info.EmailAdvancedSettingsInfo, channel);
			}
			return model;
		}

		private static ContractBackupType ToContract(MetaBackupType type)
		{
			switch (type)
			{
				case MetaBackupType.Full: return ContractBackupType.Full;
				case MetaBackupType.Diff: return ContractBackupType.Diff;
				// TranLog maps to LogTran. Any other value becomes Unknown.
				case MetaBackupType.TranLog: return ContractBackupType.LogTran;
				case MetaBackupType.Inc: return ContractBackupType.Inc;
				default: return ContractBackupType.Unknown;
			}
		}
	}
}
