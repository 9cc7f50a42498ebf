namespace Registrator.UI.Models.Dialog
{
    /// <summary>
    /// Модели для работы с названиями базы данных - нужно для диалоговых окон для создания и переименования
    /// </summary>
    public class NameDialogModel
    {
        /// <summary>
        /// Делегат для закрытие диалогового окна
        /// </summary>
        public IDialogClose DialogClose;
        /// <summary>
        /// Возвращает установленное имя
        /// </summary>
        public string Name { get; set; }

        public NameDialogType DialogType { get; }

        /// <summary>
        /// Создание модели
        /// </summary>
        /// <param name="dialogType">Тип диалогового окна - устройства или базы данных</param>
        public NameDialogModel(NameDialogType dialogType, IDialogClose dialogClose, string name)
        {
            DialogType = dialogType;
            Name = name;
            DialogClose = dialogClose;
        }
        /// <summary>
        /// Lets a caller pass a plain callback instead of an IDialogClose; the callback is wrapped
        /// and receives only string results.
        /// </summary>
        public NameDialogModel(NameDialogType dialogType, string name, System.Action<string> closeAction)
        {
            DialogType = dialogType;
            Name = name;
            DialogClose = new NameDialogActionWrapper(closeAction);
        }
        /// <summary>
        /// Device or File; picks which kind of item the dialog names.
        /// </summary>
        public enum NameDialogType
        {
            Device,
            File
        }

        /// <summary>
        /// Обертка на действие
        /// </summary>
        public class NameDialogActionWrapper : IDialogClose
        {
            System.Action<string> _action;
            public NameDialogActionWrapper(System.Action<string> action)
            {
                _action = action;
            }

            /// <summary>
            /// Results that are not strings, including null, are dropped silently, so the callback
            /// never sees a non-string value.
            /// </summary>
            public void Close(object result)
            {
                if (result is string str)
                {
                    // A null action is allowed; closing then does nothing.
                    _action?.Invoke(str);
                }
            }
        }
    }
    
}
