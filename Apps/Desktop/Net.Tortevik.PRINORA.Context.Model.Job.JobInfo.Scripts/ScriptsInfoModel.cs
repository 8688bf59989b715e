using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts
{
	/// <summary>
	/// A job's scripts: whether they run, and those run before and after its backup, in their
	/// order. Empty scripts are not sent to the service.
	/// </summary>
	public class ScriptsInfoModel : ModelBase
	{
		private bool _isEnabled;

		public ScriptsInfoModel(JobInfoModel jobInfo = null)
		{
			JobInfo = jobInfo;
		}

		/// <summary>The job info the scripts belong to (its job settings tell the server's kind).</summary>
		public JobInfoModel JobInfo { get; }

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { SetField(ref _isEnabled, value); }
		}

		public ObservableCollection<ScriptInfoModel> Before { get; } = new ObservableCollection<ScriptInfoModel>();

		public ObservableCollection<ScriptInfoModel> After { get; } = new ObservableCollection<ScriptInfoModel>();

		/// <summary>Adds a script of the kind given at the end of its list.</summary>
		public ScriptInfoModel Add(ScriptExecType execType, string script)
		{
			var list = execType == ScriptExecType.BeforeExecution ? Before : After;
			var item = new ScriptInfoModel(execType, this) { Script = script, Order = list.Count == 0 ? 0 : list.Max(x => x.Order) + 1 };
			list.Add(item);
			return item;
		}

		/// <summary>Puts an edited copy in the place of the script it was made from (same kind and order).</summary>
		public void Replace(ScriptInfoModel edited)
		{
			var list = edited.ScriptExecType.Value == ScriptExecType.BeforeExecution ? Before : After;
			var index = list.ToList().FindIndex(x => x.Order == edited.Order);
			edited.ScriptsInfo = this;
			if (index < 0)
			{
				list.Add(edited);
			}
			else
			{
				list[index] = edited;
			}
		}

		public ScriptsInfo ToContract()
		{
			return new ScriptsInfo
			{
				IsEnabled = IsEnabled,
				Before = Before.Where(x => !x.IsEmpty).OrderBy(x => x.Order).Select(x => x.ToContract()).ToArray(),
				After = After.Where(x => !x.IsEmpty).OrderBy(x => x.Order).Select(x => x.ToContract()).ToArray()
			};
		}

		public static ScriptsInfoModel FromContract(ScriptsInfo info, JobInfoModel jobInfo)
		{
			var model = new ScriptsInfoModel(jobInfo) { IsEnabled = info?.IsEnabled ?? false };
			foreach (var script in (info?.Before ?? new ScriptInfo[0]).OrderBy(x => x.Order))
			{
				model.Before.Add(ScriptInfoModel.FromContract(script, ScriptExecType.BeforeExecution, model));
			}
			foreach (var script in (info?.After ?? new ScriptInfo[0]).OrderBy(x => x.Order))
			{
				model.After.Add(ScriptInfoModel.FromContract(script, ScriptExecType.AfterExecution, model));
			}
			return model;
		}
	}
}
