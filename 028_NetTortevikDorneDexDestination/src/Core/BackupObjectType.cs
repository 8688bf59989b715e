namespace Net.Tortevik.DorneDex.Destination.Core
{
  using System.Xml.Serialization;

  using Net.Tortevik.DorneDex.Defs;

  /// <summary>
  /// Тип резервной копии.
  /// </summary>
  public class BackupObjectType : IBackupObjectType
  {
    #region Constructors

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor. Removing it breaks serialization
    /// of the type.
    /// </summary>
    public BackupObjectType()
    {
    }

    public BackupObjectType(byte backupType)
    {
      this.BackupType = backupType;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets тип бекапа.
    /// </summary>
    [XmlAttribute("BackupType")]
    public byte BackupType { get; set; }

    #endregion Properties
  }
}
