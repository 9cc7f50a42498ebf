/*
 * Generic dialog that keeps the DialogModel passed to Prepare. On close it closes itself and then
 * sends the fixed result "12" to that model's DialogClose.
 */
using MvvmCross.ViewModels;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    public class DialogViewModel : MvxViewModel<DialogModel>
    {
        private readonly ICustomNavigation _navigationService;

        private DialogModel _dialogModel;
        public DialogViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(DialogModel parameter)
        {
            base.Prepare();
            _dialogModel = parameter;
        }

        public void CloseCommand()
        {
            _ = _navigationService.Close(this);
            // _dialogModel is set only in Prepare, so this depends on Prepare having run first.
            _dialogModel.DialogClose.Close("12");
        }
    }
}
