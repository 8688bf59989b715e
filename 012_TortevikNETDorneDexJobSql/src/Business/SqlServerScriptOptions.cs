/*
 * Builds a set of on/off switches, one for each kind of SQL Server object or content to script,
 * plus a factory that switches them all on. CreateAll finds the switches by reflecting over the
 * public instance properties declared here, so a new bool property is enabled without changing it.
 */
using System.Reflection;

namespace Tortevik.NET.DorneDex.Job.Sql.Business;

public class SqlServerScriptOptions
{
  public bool ScriptDatabaseHeader { get; set; }
  public bool ScriptRolesAndUsers { get; set; }
  public bool ScriptSchemas { get; set; }
  public bool ScriptUserDefinedTypes { get; set; }
  public bool ScriptAssemblies { get; set; }
  public bool ScriptUserDefinedAggregates { get; set; }
  public bool ScriptUserDefinedFunctionsAndProcedures { get; set; }
  public bool ScriptViews { get; set; }
  public bool ScriptTabes { get; set; }
  public bool ScriptData { get; set; }
  public bool ScriptIndexes { get; set; }
  public bool ScriptTriggers { get; set; }
  public bool ScriptFullTextCatalogs { get; set; }
  public bool ScriptCheckConstraints { get; set; }
  public bool ScriptCertificates { get; set; }
  public bool ScriptPermissions { get; set; }

  public static SqlServerScriptOptions CreateAll()
  {
    var result = new SqlServerScriptOptions();
    foreach (var boolProperty in result.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
    {
      // Skipping non-bool properties keeps SetValue from receiving true for another property type,
      // which would throw an ArgumentException.
      if (boolProperty.PropertyType != typeof(bool))
        continue;

      boolProperty.SetValue(result, true);
    }
    return result;
  }
}
