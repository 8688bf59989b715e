using System;
using Net.Tortevik.DorneDex.Job.Business.Common.JobScripting;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
	/// <summary>
	/// A job script as the desktop app shows it (the reverse of Convectors' ScriptsInfo.ToServiceData).
	/// </summary>
	public static class ScriptEntryConvectors
	{
		/// <summary>
		/// The script's lines joined by new lines; the order is the entry's own, or 0 for an entry kind
		/// that keeps none.
		/// </summary>
		public static ScriptInfo ToDesktopData(this IScriptEntry scriptEntry)
		{
			return new ScriptInfo
			{
				Script = string.Join(Environment.NewLine, scriptEntry.CommandScript.Text),
				Order = (scriptEntry as ScriptEntry)?.Order ?? 0
			};
		}
	}
}
