/*
 * Internal contract for view models that expose a toolbar back command.
 */
using MvvmCross.Commands;

namespace Registrator.UI.ViewModels
{
    internal interface IToolbar
    {
        IMvxCommand BackCommand { get; }
    }
}
