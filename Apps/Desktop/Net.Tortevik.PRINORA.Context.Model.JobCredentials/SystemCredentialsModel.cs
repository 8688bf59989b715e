using System;
using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>
	/// The Windows account a job runs under: the service's own (<see cref="LogOnType.Service"/>)
	/// or another (<see cref="LogOnType.Custom"/>: user, domain, password). The windows edit a
	/// copy (<see cref="Clone"/>); <see cref="SaveJobSystemCredentialsCommand"/> saves it for the
	/// job given as parameter, <see cref="TestCommand"/> has the service try the account.
	/// </summary>
	public class SystemCredentialsModel : ModelBase, ICloneable, IDataErrorInfo
	{
		private readonly DesktopChannelHandler _channel;
		private LogOnType _logOnType = LogOnType.Service;
		private string _domainName;
		private string _userName;
		private string _password;

		public SystemCredentialsModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			SaveJobSystemCredentialsCommand = CommandFactory.Create(p => Save(p as BaseJobSettingsModel));
			TestCommand = CommandFactory.Create(p => LastTestResult = Channel.RunF(s => s.TestSystemCredentials(ToContract())).GetValueOrThrow(), p => Error == null);
		}

		public LogOnType LogOnType
		{
			get { return _logOnType; }
			set
			{
				if (SetField(ref _logOnType, value))
				{
					OnPropertyChanged(nameof(IsCustom));
				}
			}
		}

		public bool IsCustom
		{
			get { return LogOnType == LogOnType.Custom; }
			set { LogOnType = value ? LogOnType.Custom : LogOnType.Service; }
		}

		public string DomainName
		{
			get { return _domainName; }
			set { SetField(ref _domainName, value); }
		}

		public string UserName
		{
			get { return _userName; }
			set { SetField(ref _userName, value); }
		}

		public string Password
		{
			get { return _password; }
			set { SetField(ref _password, value); }
		}

		/// <summary>The account the service runs under (shown beside the choice).</summary>
		public string ServiceUserName { get; private set; }

		public TestResult LastTestResult { get; private set; }

		/// <summary>Saves the account for the job given as parameter (a saved job's settings model).</summary>
		public DelegateCommand SaveJobSystemCredentialsCommand { get; }

		public DelegateCommand TestCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		/// <summary>Another account needs its user name ("user" or "domain\user"); the service's own needs nothing.</summary>
		public string this[string columnName]
		{
			get
			{
				if (columnName == nameof(UserName) && IsCustom && string.IsNullOrWhiteSpace(UserName))
				{
					return "Enter the user name.";
				}
				return null;
			}
		}

		public string Error => this[nameof(UserName)];

		public static SystemCredentialsModel FromContract(SystemCredentialsInfo info, DesktopChannelHandler channel = null)
		{
			var model = new SystemCredentialsModel(channel);
			if (info != null)
			{
				model._logOnType = info.LogOnType;
				model._domainName = info.DomainName;
				model._userName = info.UserName;
				model._password = info.Password;
				model.ServiceUserName = info.ServiceUserName;
			}
			return model;
		}

		/// <summary>The account as the service takes it; "domain\user" in the user name gives the domain.</summary>
		public SystemCredentialsInfo ToContract()
		{
			if (!IsCustom)
			{
				return new SystemCredentialsInfo { LogOnType = LogOnType.Service, ServiceUserName = ServiceUserName };
			}
			var domain = DomainName;
			var user = UserName?.Trim();
			var slash = user?.IndexOf('\\') ?? -1;
			if (slash > 0 && string.IsNullOrWhiteSpace(domain))
			{
				domain = user.Substring(0, slash);
				user = user.Substring(slash + 1);
			}
			return new SystemCredentialsInfo { LogOnType = LogOnType.Custom, DomainName = domain, UserName = user, Password = Password, ServiceUserName = ServiceUserName };
		}

		public object Clone()
		{
			return new SystemCredentialsModel(_channel)
			{
				_logOnType = _logOnType, _domainName = _domainName, _userName = _userName, _password = _password,
				ServiceUserName = ServiceUserName
			};
		}

		/// <summary>Loads the job's account from the service.</summary>
		public static SystemCredentialsModel Load(int jobId, DesktopChannelHandler channel = null)
		{
			var handler = channel ?? AppModel.Instance.AppController.ChannelHandler;
			return FromContract(handler.RunF(s => s.LoadSystemCredentials(jobId)).GetValueOrThrow(), channel);
		}

		private void Save(BaseJobSettingsModel job)
		{
			if (job?.JobId == null)
			{
				throw new InvalidOperationException("The job is not saved yet.");
			}
			var error = Error;
			if (error != null)
			{
				throw new InvalidOperationException(error);
			}
			var jobId = job.JobId.Value;
			var info = ToContract();
			Channel.RunF(s => s.SaveJobSystemCredentials(jobId, info)).GetValueOrThrow();
		}
	}
}
