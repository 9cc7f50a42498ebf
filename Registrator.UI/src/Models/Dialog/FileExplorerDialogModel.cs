/*
 * Holds the close callback and the root folder for a file explorer dialog.
 */
using MvvmCross.ViewModels;

namespace Registrator.UI.Models.Dialog
{
    public class FileExplorerDialogModel : MvxNotifyPropertyChanged
    {
        public IDialogClose DialogClose;
        public string RootDir { get; }

        public FileExplorerDialogModel(IDialogClose dialogClose, string  rootDir)
        {
            DialogClose = dialogClose;
            // Backslashes become forward slashes, so "C:\data\logs" becomes "C:/data/logs".
            RootDir = rootDir.Replace("\\", "/");
        }
    }
}
