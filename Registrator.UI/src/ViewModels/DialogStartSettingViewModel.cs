/*
 * Start-up settings dialog with three actions: reset the admin password, reset the device, or
 * close. The IDialogClose received in Prepare is passed on to the reset-password dialog, so that
 * dialog answers the same caller. Close answers that caller with false. Device reset first asks
 * for confirmation and then shows a non-cancelable progress dialog. It runs the registrator's
 * ResetToDefault and then, on the main thread, waits two seconds, closes the progress dialog,
 * reboots the OS if the reset failed, and opens the login screen.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Service;
using Registrator.DAL;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using System;
using System.Threading.Tasks;

namespace Registrator.UI.ViewModels
{
    public class DialogStartSettingViewModel : MvxViewModel<IDialogClose>
    {
        private readonly ICustomNavigation _navigationService;
        private IDialogClose _closeAction;
        public DialogStartSettingViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(IDialogClose parameter)
        {
            _closeAction = parameter;
        }

        private MvxRelayCommand _resetAdminPasswordCommand;
        public IMvxCommand ResetAdminPasswordCommand
        {
            get
            {
                return _resetAdminPasswordCommand ?? (_resetAdminPasswordCommand = new MvxRelayCommand(() =>
                {
                    // This dialog closes itself before opening the password dialog and hands it
                    // _closeAction instead of calling it here.
                    _ = _navigationService.Close(this);
                    _ = _navigationService.Navigate<DialogResetAdminPasswordViewModel, IDialogClose>(_closeAction);
                }, TimeSpan.FromSeconds(1)));
            }
        }

        private MvxRelayCommand _resetDeviceCommand;
        public IMvxCommand ResetDeviceCommand
        {
            get
            {
                return _resetDeviceCommand ?? (_resetDeviceCommand = new MvxRelayCommand(async () =>
                {
                    // The answer callback acts only when it reports the "reset_all" key with a
                    // true value. Any other answer leaves the device untouched.
                    await _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("reset_all", "Вы действительно хотите сбросить настройки?", async key =>
                    {
                        if (key.Key == "reset_all" && key.Value)
                        {
                            var progress = new DialogProgressModel(isCancelable: false, progressTitle: "Синхронизация", finishTitle: "");
                            await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(progress);
                            // The registrator manager is resolved from the IoC container when the
                            // reset runs, not injected.
                            var success = await Mvx.IoCProvider.Resolve<IRegistratorManager>().ResetToDefault();
                            // The remaining UI steps are queued on the main thread, because the
                            // await above may resume on a different thread.
                            InvokeOnMainThread(async () =>
                            {
                                await Task.Delay(2000);
                                progress.Close();
                                if (!success)
                                {
                                    // Reboot is requested only when the reset returned false. The
                                    // close and login navigation below still follow in the code.
                                    Mvx.IoCProvider.Resolve<IOsService>().Reboot();
                                }
                                await _navigationService.Close(this);
                                await _navigationService.Navigate<LoginViewModel>();
                            }, true);
                        }
                    }));
                }, TimeSpan.FromSeconds(1)));
            }
        }

        private MvxRelayCommand _closeCommand;
        public IMvxCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new MvxRelayCommand(() =>
                {
                    _ = _navigationService.Close(this);
                    _closeAction.Close(false);
                }, TimeSpan.FromSeconds(1)));
            }
        }
    }
}
