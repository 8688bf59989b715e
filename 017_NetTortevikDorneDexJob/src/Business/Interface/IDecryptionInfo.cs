/*
 * Decryption switch and password with change notification, the input-side match to the password in
 * IEncryptionInfo.
 */
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDecryptionInfo : INotifyPropertyChanged
    {
        bool IsDecryptionEnabled { get; set; }
        string Password { get; set; }
    }
}
