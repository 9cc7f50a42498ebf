/*
 * Holds the text of a yes/no question dialog and the target that receives its answer. Button
 * captions come either from the caller or from LocalizeWorker, whose pair supplies the positive
 * text as Key and the negative text as Value. ActionWrapper adapts a plain callback into
 * IDialogClose, so callers can pass either form.
 */
using MvvmCross.ViewModels;
using Registrator.UI.ViewModels;
using System;

namespace Registrator.UI.Models.Dialog
{
    public class QuestionDialogModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Делегат для закрытие диалогового окна с возвращением значения
        /// </summary>
        public IDialogClose DialogClose;

        public QuestionDialogModel(string key, string message, System.Action<System.Collections.Generic.KeyValuePair<string, bool>> closeAction)
        {
            Key = key;
            Message = message;
            NegativeText = LocalizeWorker.GetQuestionTextButton().Value;
            PositiveText = LocalizeWorker.GetQuestionTextButton().Key;
            // The callback is wrapped so the dialog can report through the common Close(object)
            // entry point.
            DialogClose = new ActionWrapper(closeAction); 
        }
        public QuestionDialogModel(string key, string message, IDialogClose dialogClose)
        {
            Key = key;
            Message = message;
            NegativeText = LocalizeWorker.GetQuestionTextButton().Value;
            PositiveText = LocalizeWorker.GetQuestionTextButton().Key;
            DialogClose = dialogClose;
        }
        public QuestionDialogModel(string key, string message, string positiveText, string negativeText, IDialogClose dialogClose)
        {
            Key = key;
            Message = message;
            NegativeText = negativeText;
            PositiveText = positiveText;
            DialogClose = dialogClose;
        }

        /// <summary>
        /// Key is fixed at construction, unlike the texts below, which may be changed later and
        /// notify bound views.
        /// </summary>
        public string Key { get; }

        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                // Ordinal-equal values are ignored so no redundant PropertyChanged is raised; the
                // same rule holds for both button texts.
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                this.RaisePropertyChanged(()=> Message);
            }
        }
        private string _actionNegative;
        public string NegativeText
        {
            get => _actionNegative;
            set
            {
                if (string.Equals(_actionNegative, value, StringComparison.Ordinal)) return;
                _actionNegative = value;
                this.RaisePropertyChanged(() => NegativeText);
            }
        }
        private string _actionPositive;
        public string PositiveText
        {
            get => _actionPositive;
            set
            {
                if (string.Equals(_actionPositive, value, StringComparison.Ordinal)) return;
                _actionPositive = value;
                this.RaisePropertyChanged(() => PositiveText);
            }
        }
    }

    /// <summary>
    /// Forwards a dialog result to a callback that takes a string-to-bool pair.
    /// </summary>
    public class ActionWrapper : IDialogClose
    {
        System.Action<System.Collections.Generic.KeyValuePair<string, bool>> _action;
        public ActionWrapper(System.Action<System.Collections.Generic.KeyValuePair<string, bool>> action)
        {
            _action = action;
        }

        public void Close(object result)
        {
            // Results of any other type, including null, are dropped silently, and a null callback
            // is skipped.
            if (result is System.Collections.Generic.KeyValuePair<string, bool> pair)
            {
                _action?.Invoke(pair);
            }
        }
    }
}
