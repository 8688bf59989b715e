/*
 * Stores whether the DBMS connection is tested before saving, as an XML attribute that reads as
 * true until set.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public class AppGeneralState : BaseState
    {
        private bool? _testDbmsConnectionBeforeSave;

        #region XML

        [XmlAttribute("TestDbmsConnectionBeforeSave")]
        [XmlDefaultValue(true)]
        public bool TestDbmsConnectionBeforeSave
        {
            get { return _testDbmsConnectionBeforeSave.GetValueOrDefault(true); }
            set
            {
                // A null field differs from any bool, so the first explicit true still notifies
                // although the getter already reported true.
                if (_testDbmsConnectionBeforeSave != value)
                {
                    _testDbmsConnectionBeforeSave = value;
                    OnPropertyChanged(nameof(TestDbmsConnectionBeforeSave));
                }
            }
        }

        
        #endregion
    }
}
