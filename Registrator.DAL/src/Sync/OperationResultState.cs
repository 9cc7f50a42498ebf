namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Состояния операции, передаваемые в данных успешного результата
    /// </summary>
    public static class OperationResultState
    {
        /// <summary>
        /// Операция уже выполняется (не количество и не размер данных)
        /// </summary>
        public const int IN_PROGRESS = -1;
    }
}
