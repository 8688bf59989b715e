using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>
	/// Asks the service to connect to a destination's server (its connection test, the fingerprint
	/// not checked) and keeps what the test reported of the server (<see cref="Data"/>, e.g. the key
	/// "ServerPublicKeyFingerprint").
	/// </summary>
	public class RequestFingerprintModel : ModelBase
	{
		private readonly JobDestinationFtpInfoModel _destination;
		private readonly DesktopChannelHandler _channel;
		private IList<FingerprintKeyDataModel> _data;
		private string _message;

		public RequestFingerprintModel(JobDestinationFtpInfoModel destination, string protocolName, string address, DesktopChannelHandler channel)
		{
			_destination = destination;
			_channel = channel;
			ProtocolName = protocolName;
			Address = address;
			RequestCommand = CommandFactory.Create(p => Request());
		}

		public string ProtocolName { get; }

		public string Address { get; }

		/// <summary>What the server's test reported (null until asked).</summary>
		public IList<FingerprintKeyDataModel> Data
		{
			get { return _data; }
			private set { SetField(ref _data, value); }
		}

		/// <summary>The test's message.</summary>
		public string Message
		{
			get { return _message; }
			private set { SetField(ref _message, value); }
		}

		public DelegateCommand RequestCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void Request()
		{
			JobDestinationFtpInfo info = _destination.ToContract();
			info.FtpDestinationSettingsInfo.VerifyServerFingerprint = false;
			var result = Channel.RunF(s => s.TestDestination(DestinationType.Ftp, info, null)).GetValueOrThrow();
			Message = result?.Message;
			Data = (result?.Data ?? new Dictionary<string, string>()).Select(x => new FingerprintKeyDataModel(x.Key, x.Value)).ToList();
		}
	}

	/// <summary>One value a server's test reported.</summary>
	public class FingerprintKeyDataModel
	{
		public FingerprintKeyDataModel(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; }

		public string Value { get; }
	}
}
