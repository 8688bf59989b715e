using Newtonsoft.Json;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Script
{
    public class ExecuteScriptResponse
    {
        /// <summary>
        /// Bound to the JSON "username" field.
        /// </summary>
        [JsonProperty("username")] public bool Success { get; set; }

        [JsonProperty("error")] public string Error { get; set; }
    }
}
