using System.ComponentModel;

namespace Tortevik.Net.DorneDex.Service.State
{
    /// <summary>
    /// Base of the service's persisted states: each setter calls OnPropertyChanged when its value
    /// really changes, which the state managers pass on as StateChanged.
    /// </summary>
    public abstract class BaseState : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
