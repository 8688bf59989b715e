/*
 * Change-notifying mail settings that expose the recipient address.
 */
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface ISmtpInfo : INotifyPropertyChanged
    {
        string AddressTo { get; set; }
    }
}
