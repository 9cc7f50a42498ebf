/*
 * Holds the text for a single-button message dialog as bindable properties that raise change
 * notifications only when a value really changes. Each constructor fills Message and ButtonText
 * from a different source: raw strings, a localized device or channel error, a parameter code, or
 * a numeric code. Where no button text is passed, the button falls back to the localized OK text.
 * Only the keyed constructor wires a close callback, through ActionWrapper, and every other
 * constructor leaves DialogClose null.
 */
using System;
using MvvmCross.ViewModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Templates;

namespace Registrator.UI.Models
{
    public class MessageDialogModel : MvxNotifyPropertyChanged
    {
        private string _key;
        /// <summary>
        /// Set only by the four-argument constructor and null for all the others, so callers must
        /// check it before calling Close.
        /// </summary>
        public IDialogClose DialogClose;

        public MessageDialogModel(string key, string message, string buttonText, Action<string> closeAction)
        {
            Key = key;
            Message = message;
            ButtonText = buttonText;
            DialogClose = new ActionWrapper(closeAction);
        }

        public MessageDialogModel(string message, string buttonText)
        {
            Message = message;
            ButtonText = buttonText;
        }

        public MessageDialogModel(string message)
        {
            Message = message;
            ButtonText = LocalizeWorker.GetOkText();
        }

        public MessageDialogModel(DeviceError deviceError)
        {
            Message = LocalizeWorker.GetLocale(deviceError);
            ButtonText = LocalizeWorker.GetOkText();
        }

        public MessageDialogModel(ChannelError channelError)
        {
            Message = LocalizeWorker.GetLocale(channelError);
            ButtonText = LocalizeWorker.GetOkText();
        }

        /// <summary>
        /// Message is the value's "G" format string and is not looked up in the localizations.
        /// </summary>
        public MessageDialogModel(ManagmentParamCode managmentParamCode)
        {
            Message = managmentParamCode.ToString("G");
            ButtonText = LocalizeWorker.GetOkText();
        }

        /// <summary>
        /// Message is a fixed, unlocalized prefix with the code appended, so code 7 yields that
        /// prefix followed by 7.
        /// </summary>
        public MessageDialogModel(int code)
        {
            Message = "Ошибка № " + code;
            ButtonText = LocalizeWorker.GetOkText();
        }

        public string Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value, StringComparison.Ordinal)) return;
                _key = value;
                RaisePropertyChanged(() => Key);
            }
        }

        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        private string _buttonText;

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal)) return;
                _buttonText = value;
                RaisePropertyChanged(() => ButtonText);
            }
        }
    }

    internal class ActionWrapper : IDialogClose
    {
        private Action<string> _action;

        public ActionWrapper(Action<string> action)
        {
            _action = action;
        }

        public void Close(object result)
        {
            // Forwards the result only when it is a string; a null result, any other result type
            // or a null action does nothing.
            if (result is string s) _action?.Invoke(s);
        }
    }
}
