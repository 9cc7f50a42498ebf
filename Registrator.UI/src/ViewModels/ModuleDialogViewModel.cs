/*
 * Runs a module dialog: Prepare builds DialogModel from the navigation parameter, Cancel closes
 * the view, and Save closes it and passes DialogModel to its DialogClose only after the form
 * validates.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models.Dialog;
using System;
using System.Threading;


namespace Registrator.UI.ViewModels
{
    public class ModuleDialogViewModel : MvxViewModel<ModuleDialogModel>
    {
        readonly ICustomNavigation _navigationService;
        public ModuleDialogModel DialogModel;

        MvxRelayCommand _cancelCommand;
        MvxRelayCommand _saveCommand;

        public ModuleDialogViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(ModuleDialogModel parameter)
        {
            // Both commands read this field, so Prepare must run before either one executes.
            DialogModel = new ModuleDialogModel(parameter);
        }

        /// <summary>
        /// Each command is created on first access and then reused from the field.
        /// </summary>
        public IMvxCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() => _navigationService.Close(this, new CancellationToken()), TimeSpan.FromSeconds(1d)));

        public IMvxCommand SaveCommand => _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
        {
            // If validation fails, nothing else happens and the dialog stays open.
            if (DialogModel.ValidateFormFromDialog())
            {
                // This is set before DialogClose.Close gets the model, so the receiver sees the
                // save flag.
                DialogModel.IsSaveModel = true;
                _navigationService.Close(this, new CancellationToken());
                DialogModel.DialogClose.Close(DialogModel);
            }
        }, TimeSpan.FromSeconds(1d)));
    }
}
