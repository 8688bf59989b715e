/*
 * Data contract for a database connection, with an id, a name and version numbers; Id and
 * RemoteVersion are nullable, so either may be absent.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Job.Core
{
  [DataContract]
  public class DatabaseConnectionDef
  {
    [DataMember]
    public long? Id { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public int Version { get; set; }
    [DataMember]
    public int? RemoteVersion { get; set; }
  }
}
