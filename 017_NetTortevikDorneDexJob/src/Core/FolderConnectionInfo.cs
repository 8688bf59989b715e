/*
 * Folder connection settings made of one path, serialized as an XML attribute; the parameterless
 * constructor lets XmlSerializer create instances.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
  using System.Xml.Serialization;

  public class FolderConnectionInfo : IFolderConnectionInfo
  {
    public FolderConnectionInfo()
    {
    }

    public FolderConnectionInfo(string path)
      : this()
    {
      this.Path = path;
    }

    [XmlAttribute("Path")]
    public string Path { get; set; }
  }
}
