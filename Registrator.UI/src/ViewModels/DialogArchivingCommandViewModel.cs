/*
 * Runs a confirmation dialog that pauses or resumes USB archiving. Prepare takes the message model
 * and sets Archiving when its Key is "pause_archiving", and ArchivingStopped exposes the inverse
 * for bindings. PauseCommand and PlayCommand call the USB facade, report Model.Key to the caller's
 * DialogClose if one is set, and then close the dialog.
 */
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.Core.Usb;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    public class DialogArchivingCommandViewModel : MvxViewModel<MessageDialogModel>
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUsbFacade _usbFacade;

        private MessageDialogModel _model;
        public MessageDialogModel Model
        {
            get { return _model; }
            set
            {
                if (Equals(_model, value))
                    return;

                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        private bool _archiving;
        public bool Archiving
        {
            get { return _archiving; }
            set
            {
                if (_archiving == value)
                    return;

                _archiving = value;
                RaisePropertyChanged(() => ArchivingStopped);
                RaisePropertyChanged(() => Archiving);
                RaisePropertyChanged(() => Archiving);
                RaisePropertyChanged(() => ArchivingStopped);
            }
        }

        /// <summary>
        /// Derived from the same field, so it is announced whenever Archiving changes.
        /// </summary>
        public bool ArchivingStopped => !_archiving;

        public DialogArchivingCommandViewModel(ICustomNavigation navigationService, IUsbFacade usbFacade)
        {
            _navigationService = navigationService;
            _usbFacade = usbFacade;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        public override void Prepare(MessageDialogModel parameter)
        {
            Model = parameter;
            Archiving = parameter.Key == "pause_archiving";
        }

        public void PauseCommand()
        {
            // The timer is stopped before the sync, the reverse of the start order in PlayCommand.
            _usbFacade.StopTimer();
            _usbFacade.StopSync();
            // DialogClose may be null; then no result is reported and the dialog just closes.
            Model.DialogClose?.Close(Model.Key);
            _navigationService.Close(this);
        }

        public void PlayCommand()
        {
            _usbFacade.StartSync();
            _usbFacade.StartTimer();
            Model.DialogClose?.Close(Model.Key);
            _navigationService.Close(this);
        }
    }
}
