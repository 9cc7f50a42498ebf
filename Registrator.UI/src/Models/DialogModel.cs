/*
 * Wraps only the close handle passed to a dialog.
 */
namespace Registrator.UI.Models
{
    public class DialogModel
    {
        public DialogModel(IDialogClose dialogClose)
        {
            DialogClose = dialogClose;
        }

        public IDialogClose DialogClose;
    }
}
