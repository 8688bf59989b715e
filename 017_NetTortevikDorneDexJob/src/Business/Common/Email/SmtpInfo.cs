/*
 * Holds one AddressTo value written as an XML attribute. It raises PropertyChanged only when the
 * new string differs in value from the current one, and assigning null over null raises nothing.
 */
using System.ComponentModel;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    public class SmtpInfo : ISmtpInfo
    {
        private string _addressTo;

        [System.Xml.Serialization.XmlAttribute("AddressTo")]
        public string AddressTo
        {
            get => _addressTo;
            set
            {
                if (_addressTo != value)
                {
                    _addressTo = value;
                    RaisePropertyChanged(nameof(AddressTo));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
