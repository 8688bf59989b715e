/*
 * JSON reply to a script run: a success flag and, on failure, error text that may contain markup.
 */
using Newtonsoft.Json;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3.Helpers
{
	public class ExecuteScriptResponse
	{
		[JsonProperty("success")]
		public bool Success { get; set; }

		[JsonProperty("error")]
		public string Error { get; set; }
	}
}
