namespace Registrator.Core.Usb
{
    /// <summary>
    /// Код ошибки при синхронизации данных
    /// </summary>    
    public enum SyncError
    {
        /// <summary>
        /// Нет внешнего устройства
        /// </summary>
        NoSyncTarget,        
        
        /// <summary>
        /// Внутренняя ошибка
        /// </summary>
        InternalError
    }
}
