/*
 * Models for a single-choice spinner dialog: a header, numbered items and a close target. An
 * item's SelectCommand passes its Number to its RecyclerItem. The close target is either an
 * IDialogClose that is passed in, or a wrapper that forwards an int result to an Action<int>.
 */
using MvvmCross.ViewModels;
using Registrator.UI.ViewModels;
using System;
using System.Collections.Generic;

namespace Registrator.UI.Models.Dialog
{
    public class DialogSpinnerItemModel
    {
        public int Number { get; set; }
        public string Value { get; set; }
        public bool IsSelected { get; set; }

        public IRecyclerItem RecyclerItem { get; set; }

        public DialogSpinnerItemModel(int number, string value, bool isSelected)
        {
            Number = number;
            Value = value;
            IsSelected = isSelected;
            // Left null here; it must be assigned before SelectCommand runs, because that method
            // calls it without a null check.
            RecyclerItem = null;
        }

        public void SelectCommand()
        {
            RecyclerItem.OnClick(Number);
        }
    }

    public class DialogSpinnerModel
    {
        public string HeaderDialog { get; }
        public List<DialogSpinnerItemModel> Items { get; }
        public IDialogClose DialogClose { get; }

        public DialogSpinnerModel(string header, List<DialogSpinnerItemModel> items, IDialogClose dialogClose)
        {
            HeaderDialog = header;
            Items = items;
            DialogClose = dialogClose;
        }

        /// <summary>
        /// Wraps the callback so callers that only need the chosen number do not have to implement
        /// IDialogClose.
        /// </summary>
        public DialogSpinnerModel(string header, List<DialogSpinnerItemModel> items, Action<int> closeAction)
        {
            HeaderDialog = header;
            Items = items;
            DialogClose = new DialogSpinnerActionWrapper(closeAction);
        }

        public class DialogSpinnerActionWrapper : IDialogClose
        {
            private Action<int> _action;

            public DialogSpinnerActionWrapper(Action<int> action)
            {
                _action = action;
            }

            /// <summary>
            /// Only an int result reaches the action; a result of any other type, or a null action,
            /// is ignored.
            /// </summary>
            public void Close(object result)
            {
                if (result is int number)
                {
                    _action?.Invoke(number);
                }
            }
        }
    }
}
