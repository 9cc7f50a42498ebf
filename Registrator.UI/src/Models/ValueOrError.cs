/*
 * Holds a Result<T> together with a display string kept in step with it. The display string is the
 * placeholder "----" for an error or before any value is set, and otherwise the data's ToString
 * text.
 */
using Jalmenex.Base;
using MvvmCross.ViewModels;

namespace Registrator.UI.Models
{
    public class ValueOrError<T> : MvxNotifyPropertyChanged
    {
        private Result<T> _value;
        private string _showValue;

        public Result<T> Value
        {
            get => _value;
            set
            {
                // An equal result returns before ShowValue is recomputed, so ShowValue changes
                // only when Value does.
                if (Equals(_value, value)) return;
                _value = value;
                RaisePropertyChanged(() => Value);

                if (value.IsError)
                {
                    ShowValue = "----";
                }
                else
                {
                    ShowValue = value.Data.ToString();
                }
            }
        }

        public string ShowValue
        {
            get => _showValue;
            private set
            {
                if (string.Equals(_showValue, value)) return;
                _showValue = value;
                RaisePropertyChanged(() => ShowValue);
            }
        }

        public ValueOrError()
        {
            ShowValue = "----";
        }
    }
}
