using System;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts
{
	/// <summary>
	/// One script of a job, run before or after its backup (<see cref="ScriptExecType"/>), in
	/// the job's scripts (<see cref="ScriptsInfo"/>). The script window edits a copy (<see cref="Clone"/>).
	/// </summary>
	public class ScriptInfoModel : ModelBase, ICloneable
	{
		private string _script;
		private int _order;

		public ScriptInfoModel(ScriptExecType execType, ScriptsInfoModel scriptsInfo = null)
		{
			ScriptExecType = EnumModel<ScriptExecType>.GetInstanse(execType);
			ScriptsInfo = scriptsInfo;
		}

		public EnumModel<ScriptExecType> ScriptExecType { get; }

		/// <summary>The job's scripts this one belongs to (null: none yet).</summary>
		public ScriptsInfoModel ScriptsInfo { get; internal set; }

		public string Script
		{
			get { return _script; }
			set
			{
				if (SetField(ref _script, value))
				{
					OnPropertyChanged(nameof(IsEmpty));
				}
			}
		}

		public int Order
		{
			get { return _order; }
			set { SetField(ref _order, value); }
		}

		public bool IsEmpty => string.IsNullOrWhiteSpace(Script);

		public ScriptInfo ToContract()
		{
			return new ScriptInfo { Script = Script, Order = Order };
		}

		public static ScriptInfoModel FromContract(ScriptInfo info, ScriptExecType execType, ScriptsInfoModel scriptsInfo)
		{
			return new ScriptInfoModel(execType, scriptsInfo) { Script = info?.Script, Order = info?.Order ?? 0 };
		}

		public object Clone()
		{
			return new ScriptInfoModel(ScriptExecType.Value, ScriptsInfo) { Script = Script, Order = Order };
		}
	}
}
