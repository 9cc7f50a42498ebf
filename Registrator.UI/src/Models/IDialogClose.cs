/*
 * Lets a dialog be closed from code, passing back a result of any type.
 */
namespace Registrator.UI.Models
{
    public interface IDialogClose
    {
        void Close(object result);
    }
}
