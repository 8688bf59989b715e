using Net.Tortevik.DorneDex.Log.Backup;
using System;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    /// <summary>
    /// Представляет информацию о точке восстановления.
    /// </summary>
    public class RestorePointInfo
    {
        /// <summary>
        /// Инициализирует экземпляр класса <see cref="RestorePointInfo"/>.
        /// </summary>
        /// <param name="objectType">Тип объекта восстановления.</param>
        /// <param name="timeStamp">Пользовательское время создания точки восстановления.</param>
        public RestorePointInfo(ObjectType objectType, DateTime timeStamp)
        {
            // The timestamp is stored exactly as passed; no kind or time zone conversion is
            // applied, so callers must agree on whether it is local or UTC.
            ObjectType = objectType;
            // Both properties are get-only, so an instance cannot change after construction.
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Получает тип объекта восстановления.
        /// </summary>
        public ObjectType ObjectType { get; }

        /// <summary>
        /// Получает пользовательское время создания точки восстановления.
        /// </summary>
        public DateTime TimeStamp { get; }
    }
}
