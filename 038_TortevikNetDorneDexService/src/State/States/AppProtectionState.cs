/*
 * Carries the protection switch and its password as XML attributes; these plain auto-properties
 * raise no change notification when assigned.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public sealed class AppProtectionState : BaseState
    {
        #region XML

        [XmlAttribute("IsEnabled")]
        [XmlDefaultValue(false)] 
        public bool IsEnabled { get; set; }

        [XmlAttribute("Password")]
        [XmlDefaultValue(null)]
        public string Password { get; set; }
        
        #endregion
    }
}
