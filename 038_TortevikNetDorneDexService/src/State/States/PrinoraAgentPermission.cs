/*
 * Persisted record of the agent's last permission check, holding the run state, the server's
 * detail text and the last allowed time as XML attributes. Each setter raises OnPropertyChanged
 * only when the value actually changes, so writing the same value notifies nothing.
 */
using System;
using System.Xml.Serialization;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentPermission;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public class PrinoraAgentPermission : BaseState
	{
		private StateCanRun _StateCanRun;
		private string _Detail;
		private DateTime _LastAllowedDate;

		[XmlAttribute("StateCanRun")]
		public StateCanRun StateCanRun
		{
			get { return _StateCanRun; }
			set { if (_StateCanRun != value) { _StateCanRun = value; OnPropertyChanged("StateCanRun"); } }
		}

		[XmlAttribute("Detail")]
		public string Detail
		{
			get { return _Detail; }
			set { if (_Detail != value) { _Detail = value; OnPropertyChanged("Detail"); } }
		}

		[XmlAttribute("LastAllowedDate")]
		public DateTime LastAllowedDate
		{
			get { return _LastAllowedDate; }
			set { if (_LastAllowedDate != value) { _LastAllowedDate = value; OnPropertyChanged("LastAllowedDate"); } }
		}
	}
}
