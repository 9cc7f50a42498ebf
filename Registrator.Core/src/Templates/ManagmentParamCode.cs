namespace Registrator.Core.Templates {
    /// <summary>
    /// This is the result code of template parameter operations. `None` (0) means success.
    /// </summary>
    public enum ManagmentParamCode {
        None,
        /// <summary>
        /// Внутренняя ошибка
        /// </summary>
        InternalError,
        /// <summary>
        /// Не редактируемый шаблон
        /// </summary>
        TemplateIsNotEditable,
        /// <summary>
        /// Параметр используется
        /// </summary>
        ParameterIsUsed,
        /// <summary>
        /// Шаблон уже существует
        /// </summary>
        AlreadyExist,
        /// <summary>
        /// Конфликт имени параметра
        /// </summary>
        ParameterConflictName,
        /// <summary>
        /// Не найден
        /// </summary>
        NotFound,
        /// <summary>
        /// Неизвестная ошибка
        /// </summary>
        UnknownError
    }
}
