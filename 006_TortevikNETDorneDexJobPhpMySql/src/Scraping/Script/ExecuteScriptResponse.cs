using Newtonsoft.Json;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Script
{
    public class ExecuteScriptResponse
    {
        /// <summary>
        /// Bound to the JSON "success" field.
        /// </summary>
        [JsonProperty("success")] public bool Success { get; set; }

        [JsonProperty("error")] public string Error { get; set; }
    }
}
