/*
 * Runs a USB memory-card extraction as soon as its dialog appears, then reports the outcome as
 * text. ViewAppeared marks processing and starts a background task. The task waits, asks the
 * facade for the connected device, then calls SaveRemove on that device's Uuid, with or without
 * the model's date period. An error at either step sets an error message carrying the facade's
 * error code. Success sets a completion message. In every case IsProcessing is cleared on the main
 * thread, which swaps WaitExtract and DoneExtract for the view.
 */
using System;
using MvvmCross.ViewModels;
using Registrator.Core.Usb;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
    public class DialogExtractUsbViewModel : MvxViewModel<DialogExtractUsbModel>
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUsbFacade _usbFacade;

        /// <summary>
        /// Supplied by Prepare and read by the background task for the period settings.
        /// </summary>
        private DialogExtractUsbModel _model;
        private bool _isProcessing;
        private string _resultMessage;

        /// <summary>
        /// WaitExtract and DoneExtract are derived from this flag, so its setter raises them as
        /// well.
        /// </summary>
        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                if (_isProcessing == value) return;
                _isProcessing = value;
                RaisePropertyChanged(() => WaitExtract);
                RaisePropertyChanged(() => DoneExtract);
                RaisePropertyChanged(() => IsProcessing);
                this.RaisePropertyChanged(() => IsProcessing);
                this.RaisePropertyChanged(() => WaitExtract);
                this.RaisePropertyChanged(() => DoneExtract);
            }
        }

        public bool WaitExtract => IsProcessing;
        public bool DoneExtract => !IsProcessing;

        public string ResultMessage
        {
            get => _resultMessage;
            set
            {
                if (String.Equals(_resultMessage, value, StringComparison.Ordinal)) return;
                _resultMessage = value;
                RaisePropertyChanged(() => ResultMessage);
                this.RaisePropertyChanged(() => ResultMessage);
            }
        }

        public DialogExtractUsbViewModel(ICustomNavigation navigationService, IUsbFacade usbFacade)
        {
            _navigationService = navigationService;
            _usbFacade = usbFacade;
        }

        public override void Prepare(DialogExtractUsbModel model)
        {
            _model = model;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Set on the calling thread before the background work starts, so the waiting state is
            // shown first.
            IsProcessing = true;
            System.Threading.Tasks.Task.Run(async () =>
            {
                //чтобы диалоговое успело построится, тогда старт будет корректным
                await System.Threading.Tasks.Task.Delay(2000);
                // An error here stops the task before any extraction is attempted.
                var result = _usbFacade.GetConnectedUsb();
                if (result.IsError)
                {
                    ResultMessage = $"Ошибка синхронизации, код ошибки: {result.ErrorCode}, попробуйте ещё раз";
                    StopProcessingMainThread();
                    return;
                }

                // PeriodEnable selects the SaveRemove overload: with it, the model's begin and end
                // dates are passed; without it, only the Uuid and false.
                var extractResult = _model.PeriodEnable
                    ? await _usbFacade.SaveRemove(result.Data.Uuid, _model.BeginDate, _model.EndDate)
                    : await _usbFacade.SaveRemove(result.Data.Uuid, false);
                if (extractResult.IsError)
                {
                    ResultMessage =
                        $"Ошибка синхронизации, код ошибки: {extractResult.ErrorCode}, попробуйте ещё раз";
                    StopProcessingMainThread();
                    return;
                }

                // ResultMessage is assigned from the background thread; only the IsProcessing
                // change is marshalled to the main thread.
                ResultMessage = " Извлечение завершено. \n Можете забрать карту памяти.";
                StopProcessingMainThread();
            });
        }

        /// <summary>
        /// Every exit path of the background task ends here so the view leaves its waiting state.
        /// </summary>
        private void StopProcessingMainThread()
        {
            InvokeOnMainThread(() => { IsProcessing = false; });
        }

        public void CloseDialogCommand()
        {
            _navigationService.Close(this);
        }
    }
}
