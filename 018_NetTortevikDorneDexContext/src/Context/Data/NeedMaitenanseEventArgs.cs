using System;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    /// <summary>
    /// Данные события запуска ежедневного обслуживания базы данных.
    /// </summary>
    public class NeedMaitenanseEventArgs : EventArgs
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="appDbType">Тип базы данных, для которой необходимо выполнить обслуживание.</param>
        public NeedMaitenanseEventArgs(AppDbType appDbType)
        {
            // Set once here; it cannot change after construction.
            AppDbType = appDbType;
        }

        /// <summary>
        /// Тип базы данных, для которой необходимо выполнить обслуживание.
        /// </summary>
        public AppDbType AppDbType { get; }
    }
}
