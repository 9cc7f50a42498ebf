namespace Registrator.UI.Models
{
    public class DialogProgressModel
    {
        public enum DialogCloseEnum
        {
            FinishWork,
            Force
        }

        public delegate void ForceCloseDelegate(DialogCloseEnum closeEnum);

        public event ForceCloseDelegate ForceCloseDialog;

        public DialogProgressModel(bool isCancelable, string progressTitle = "", string finishTitle = "", IDialogClose dialogClose = null)
        {
            ProgressTitle = progressTitle;
            FinishTitle = finishTitle;
            // The dialogClose argument is stored in the field; it may also be set
            // afterwards if it is needed.
            DialogClose = dialogClose;
            IsCancelable = isCancelable;
        }

        public string ProgressTitle { get; }
        public string FinishTitle { get; }

        public IDialogClose DialogClose;

        public bool IsCancelable { get; }


        /// <summary>
        /// Signals the listeners with Force rather than Finish, so they can tell a cancel from
        /// normal completion.
        /// </summary>
        public void Close()
        {
            ForceCloseDialog?.Invoke(DialogCloseEnum.Force);
        }

        /// <summary>
        /// Signals FinishWork: the dialog stays open with the finish title and no cancel.
        /// </summary>
        public void Finish()
        {
            ForceCloseDialog?.Invoke(DialogCloseEnum.FinishWork);
        }
    }
}
