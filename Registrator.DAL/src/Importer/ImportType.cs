namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Тип импортируемых данных.
    /// </summary>
    public enum ImportType
    {
        /// <summary>
        /// Опрос регистратора.
        /// </summary>
        data = 1,
        /// <summary>
        /// События регистратора.
        /// </summary>
        @event = 2,
        /// <summary>
        /// Опрос регистратора и события регистратора.
        /// </summary>
        all = data | @event
    }
}
