/*
 * Holds web log settings: a severity constant, a URI formed by appending "/weblog" to the
 * product's service home page, and key lists to include or exclude.
 */
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.PRINORA.Defs.Def {
  public static class WebLogDefs {

    public const short WebLogSeverity = 4;
    public static string DefaultWebLogUri { get { return ProductInfo.ProductProvider.ProductInfo.ServiceHomePage + "/weblog"; } }



    /// <summary>
    /// Each read builds a fresh array, so a caller's changes never carry into later reads.
    /// </summary>
    public static string[] AlwaysInWebLog { get { return new string[] {
	  "Job_SkipDatabaseBackup2",	
    }; } }
    public static string[] ExcludeFromWebLog { get { return new string[] {
	  "Job_FinishedWithErrors2",	
    }; } }
  }
}
