namespace Tortevik.Net.DorneDex.Service.Context
{
    /// <summary>
    /// Текущий статус обработки обновления PRINORA.
    /// </summary>
    public enum SoftwareUpdateStatus
    {
        /// <summary>
        /// Ничего не нужно, или нечего установить.
        /// </summary>
        Nothing,
        
        /// <summary>
        /// Пришло время обновить систему.
        /// </summary>
        NeedToInstall,

        /// <summary>
        /// Declared between NeedToInstall and Installing, so its underlying value is 2. Reordering
        /// the members renumbers every member after the moved one.
        /// </summary>
        LockedToInstall,
        
        /// <summary>
        /// Процесс установки обновления в данный момент запущен.
        /// </summary>
        Installing,
    }
}
