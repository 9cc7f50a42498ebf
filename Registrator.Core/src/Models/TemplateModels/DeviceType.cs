namespace Registrator.Core.Models.TemplateModels
{
    /// <summary>
    /// Тип устройств.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Входной модуль.
        /// </summary>
        InputModule,
        /// <summary>
        /// Выходной модуль.
        /// </summary>
        OutputModule,
        /// <summary>
        /// В/В модуль.
        /// </summary>
        Input_Output
    }
}
