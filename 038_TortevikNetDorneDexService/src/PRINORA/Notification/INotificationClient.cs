/*
 * Disposable client that sends one notification content per call and returns nothing.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification
{
    public interface INotificationClient : IDisposable
    {
        void Send(NotificationContent content);
    }
}
