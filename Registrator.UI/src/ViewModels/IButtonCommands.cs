/*
 * Internal contract for pages with save, delete and cancel commands, an edit-page flag and a
 * read-only permission flag.
 */
using MvvmCross.Commands;

namespace Registrator.UI.ViewModels
{

    internal interface IButtonCommands
    {
        IMvxCommand SaveCommand { get; }
        IMvxCommand DeleteCommand { get; }
        IMvxCommand CancelCommand { get; }
        bool IsEditPage { get; set; }
        bool HavePermission { get; }
    }
}
