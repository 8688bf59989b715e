using Net.Tortevik.Client.Common.SyncToGlobalDB;
using System;

namespace Tortevik.Net.DorneDex.Service.Trace
{
    /// <summary>
    /// Класс информации о бэкапе объекта
    /// </summary>
    class ObjectBackupInfo
    {
        #region Свойства

        /// <summary>
        /// Глобальный ИД задачи
        /// </summary>
        public JobId JobId { get; set; }

        /// <summary>
        /// ИД бэкапа в базе данных
        /// </summary>
        public long? BackupId { get; set; }

        /// <summary>
        /// Локальный ИД бэкапа в файле локальных журналов
        /// </summary>
        public long LocalBackupId { get; set; }

        /// <summary>
        /// Имя объекта
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Тип объекта
        /// </summary>
        public byte ObjectType { get; set; }

        /// <summary>
        /// Дата и время бэкапа объекта
        /// </summary>
        public DateTime BackupTime { get; set; }

        /// <summary>
        /// Маркер
        /// </summary>
        public string Marker { get; set; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public ObjectBackupInfo(
            JobId jobId,
            long localbackupId,
            long? backupId,
            byte objectType,
            string objectName)
        {
            // Only these five fields are set here; Marker and BackupTime keep their defaults (null
            // and DateTime.MinValue) until assigned later.
            JobId = jobId;
            LocalBackupId = localbackupId;
            BackupId = backupId;
            ObjectType = objectType;
            ObjectName = objectName;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Перевод в строку
        /// </summary>
        public override string ToString()
        {
            // Every value is wrapped in quotes, so a null Marker, BackupId or ObjectName prints as
            // an empty pair "" rather than being left out, and every field always appears.
            return
                $"{nameof(Marker)}: \"{Marker}\"; " +
                $"{nameof(JobId)}: \"{JobId}\"; " +
                $"{nameof(LocalBackupId)}: \"{LocalBackupId}\"; " +
                $"{nameof(BackupId)}: \"{BackupId}\"; " +
                $"{nameof(ObjectType)}: \"{ObjectType}\"; " +
                $"{nameof(ObjectName)}: \"{ObjectName}\"; " +
                $"{nameof(BackupTime)}: \"{BackupTime}\"";
        }

        #endregion
    }
}
