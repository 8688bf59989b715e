/*
 * Constants for job web logging: a severity value, a log address under the service home page, and
 * two lists of message keys.
 */
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.DorneDex.Log.Job
{
    public static class JobLogDefs
    {
        public const short WebLogSeverity = 4;

        public static string DefaultWebLogUri => ProductInfo.ProductProvider.ProductInfo.ServiceHomePage + "/weblog";

        /// <summary>
        /// Each read builds a new array, so a caller that changes it affects no other caller.
        /// </summary>
        public static string[] ImportantWarnings => new[]
                                                     {
                                                        "Job_SkipDatabaseBackup2"
                                                     };

        public static string[] ExcludeFromWebLog => new[]
                                                     {
                                                         "Job_FinishedWithErrors2"
                                                     };
       
    }
}
