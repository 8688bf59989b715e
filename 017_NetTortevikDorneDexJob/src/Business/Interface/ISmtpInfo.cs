/*
 * Mail settings, seen here only as the recipient address, with change notification.
 */
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface ISmtpInfo : INotifyPropertyChanged
    {
        string AddressTo { get; set; }
    }
}
