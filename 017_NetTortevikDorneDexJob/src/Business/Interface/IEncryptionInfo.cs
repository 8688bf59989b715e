/*
 * Archive encryption settings: an on/off flag, a password, a method from the Xceed Zip library and
 * a numeric strength.
 */
using System.ComponentModel;
using Xceed.Zip;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IEncryptionInfo : INotifyPropertyChanged
    {
        string Password { get; set; }
        EncryptionMethod EncryptionMethod { get; set; }
        int EncryptionStrength { get; set; }
        bool IsEncryptionEnabled { get; set; }
    }
}
