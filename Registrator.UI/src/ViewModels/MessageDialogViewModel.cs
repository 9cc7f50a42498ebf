/*
 * Shows a one-button message built from the MessageDialogModel passed in at navigation. Prepare
 * copies the model, its message and its button text into bindable properties. ButtonClick passes
 * the model's key to the model's DialogClose callback, if there is one, and then closes this
 * dialog.
 */
#region using

using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Models;

#endregion

namespace Registrator.UI.ViewModels
{
    public class MessageDialogViewModel : MvxViewModel<MessageDialogModel>
    {
        private readonly ICustomNavigation _navigationService;
        private string _message;
        private string _buttonText;
        private MessageDialogModel _model;

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;

                RaisePropertyChanged(() => Message);
            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _buttonText = value;

                RaisePropertyChanged(() => ButtonText);
            }
        }

        public MessageDialogModel Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;

                RaisePropertyChanged(() => Model);
            }
        }

        public MessageDialogViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// The key is reported before the dialog closes. With no DialogClose set, the button only
        /// closes the dialog.
        /// </summary>
        public void ButtonClick()
        {
            Model.DialogClose?.Close(Model.Key);
            _navigationService.Close(this);
        }

        /// <summary>
        /// Model must be set here before ButtonClick is used, since ButtonClick reads
        /// Model.DialogClose and Model.Key.
        /// </summary>
        public override void Prepare(MessageDialogModel parameter)
        {
            Model = parameter;
            Message = parameter.Message;
            ButtonText = parameter.ButtonText;
        }    
    }
}
