/*
 * One entry in the color picker list: a color string, whether it is the preselected entry, and the
 * item handler that a tap is forwarded to. ChoseColor passes Value to RecyclerItem.OnClick, which
 * in the picker dialog returns the color to its caller and closes the dialog.
 */
using MvvmCross.ViewModels;
using System;

namespace Registrator.UI.ViewModels
{
    public class ColorPickerDialogModel : MvxNotifyPropertyChanged
    {
        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                // Colors are compared ordinally, so strings that differ only in case count as
                // different.
                if (string.Equals(_value, value, StringComparison.Ordinal))
                    return;

                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        private bool _select;
        public bool Select
        {
            get { return _select; }
            set
            {
                if (_select == value)
                    return;

                _select = value;
                RaisePropertyChanged(() => Select);
            }
        }

        private IRecyclerItem _recyclerItem;
        public IRecyclerItem RecyclerItem
        {
            get { return _recyclerItem; }
            set
            {
                if (Equals(_recyclerItem, value))
                    return;

                _recyclerItem = value;
                RaisePropertyChanged(() => RecyclerItem);
            }
        }

        /// <summary>
        /// This constructor always leaves Select false; the other one sets it explicitly.
        /// </summary>
        public ColorPickerDialogModel(string value, IRecyclerItem recyclerItem)
        {
            Value = value;
            Select = false;
            RecyclerItem = recyclerItem;
        }

        public ColorPickerDialogModel(string value, bool select, IRecyclerItem recyclerItem)
        {
            Value = value;
            Select = select;
            RecyclerItem = recyclerItem;
        }

        public void ChoseColor()
        {
            RecyclerItem.OnClick(Value);
        }
    }
}
