/*
 * Backs a wait dialog configured by a DialogProgressModel passed in during navigation. Prepare
 * copies the model's title and cancel flag and subscribes to its ForceCloseDialog event, which
 * either closes the dialog or switches it from the waiting state to the done state. The
 * subscription is dropped when the view disappears. The cancel command and a forced close report
 * false to the model's DialogClose when one is set, and the close command reports true.
 */
using MvvmCross.ViewModels;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    public class DialogProgressViewModel : MvxViewModel<DialogProgressModel>
    {
        private readonly ICustomNavigation _navigationService;

        private DialogProgressModel _parametres;

        private string _titleDialog;
        public string TitleDialog
        {
            get => _titleDialog;
            set
            {
                if (string.Equals(_titleDialog, value, System.StringComparison.Ordinal))
                    return;
                    
                _titleDialog= value;
                RaisePropertyChanged(() => TitleDialog);
            }
        }

        private bool _waitState;
        public bool WaitState
        {
            get => _waitState;
            set
            {
                if (_waitState == value) 
                    return;
                
                _waitState = value;
                RaisePropertyChanged(() => WaitState);
            }
        }

        private bool _doneState;
        public bool DoneState
        {
            get => _doneState;
            set
            {
                if (_doneState == value) 
                    return;
                
                _doneState = value;
                RaisePropertyChanged(() => DoneState);
            }
        }

        private bool _isCancelable;
        public bool IsCancelable
        {
            get => _isCancelable;
            set
            {
                if (_isCancelable == value) 
                    return;
                
                _isCancelable = value;
                RaisePropertyChanged(() => IsCancelable);
            }
        }

        /// <summary>
        /// Starts in the waiting state, so before Prepare runs the dialog shows waiting with no
        /// title and no cancel option.
        /// </summary>
        public DialogProgressViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;

            WaitState = true;
            DoneState = false;
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize. The commands
        /// and OnEvent dereference _parametres, so they rely on Prepare having run.
        /// </summary>
        public override void Prepare(DialogProgressModel parameter)
        {
            _parametres = parameter;
            _parametres.ForceCloseDialog += OnEvent;

            TitleDialog = parameter.ProgressTitle;
            IsCancelable = parameter.IsCancelable;
        }

        /// <summary>
        /// Cancel reports false and CloseDialogCommand reports true, letting whoever supplied
        /// DialogClose tell the two apart.
        /// </summary>
        public void CancelDialogCommand()
        {
            _navigationService.Close(this);
            _parametres.DialogClose?.Close(false);
        }

        public void CloseDialogCommand()
        {
            _navigationService.Close(this);
            _parametres.DialogClose?.Close(true);
        }

        /// <summary>
        /// Force closes the dialog and reports false, just like cancelling. FinishWork keeps the
        /// dialog open, swaps the waiting state for done, removes the cancel option and shows the
        /// model's FinishTitle. Any other value does nothing.
        /// </summary>
        private void OnEvent(DialogProgressModel.DialogCloseEnum closeEnum)
        {
            if (closeEnum == DialogProgressModel.DialogCloseEnum.Force)
            {
                _navigationService.Close(this);
                _parametres.DialogClose?.Close(false);
            }

            if (closeEnum == DialogProgressModel.DialogCloseEnum.FinishWork)
            {
                WaitState = false;
                DoneState = true;
                IsCancelable = false;

                TitleDialog = _parametres.FinishTitle;
            }
        }

        /// <summary>
        /// Unsubscribing here stops events from a model that outlives the view, so a later Force or
        /// FinishWork signal is ignored by this instance.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            _parametres.ForceCloseDialog -= OnEvent;
        }
    }
}
