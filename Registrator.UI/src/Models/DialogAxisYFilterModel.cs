namespace Registrator.UI.Models
{

    /// <summary>
    /// Модель диалога ввода минимального и максимального значения границ по оси Y
    /// </summary>
    public class DialogAxisYFilterModel
    {
        /// <summary>
        /// Модель диалога фильтра данных
        /// </summary>
        /// <param name="isEnabled">Фильтрации границ</param>
        public DialogAxisYFilterModel(bool isEnabled, double minY, double maxY, IDialogClose dialogClose)
        {
            IsEnabled = isEnabled;
            DialogClose = dialogClose;
            MinY = minY;
            MaxY = maxY;
        }

        /// <summary>
        /// Включено ли фильтрация
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// Минимальное значение по оси Y
        /// </summary>
        public double MinY;

        /// <summary>
        /// Максимальное значение по оси Y
        /// </summary>
        public double MaxY;

        public IDialogClose DialogClose { get; }
    }
}
