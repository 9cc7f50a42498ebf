
/*
 * Holds what a color dialog needs: the close callback and the current value as a string.
 */
namespace Registrator.UI.Models.Dialog
{
    public class ColorDialogModel
    {
        public IDialogClose DialogClose;
        public string       Value;

        public ColorDialogModel(IDialogClose dialogClose, string value)
        {
            DialogClose = dialogClose;
            Value       = value;
        }
    }
}
