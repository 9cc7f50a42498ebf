/*
 * Wraps one spinner value with change notification, or stands in as a placeholder entry that
 * carries only a message.
 */
using MvvmCross.ViewModels;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerObject<T> : MvxNotifyPropertyChanged
    {
        private T _value;
        private string _message;
        private bool _isNull;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                    return;
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public SpinnerObject(T value)
        {
            // Goes through the setter, which skips notification when the value equals the default
            // of T.
            Value = value;
        }

        public SpinnerObject() { }

        public SpinnerObject(bool isNull, string message)
        {
            _isNull = isNull;
            _message = message;
        }

        /// <summary>
        /// False for a placeholder or when Value is null, so a placeholder never counts as a real
        /// choice.
        /// </summary>
        public bool Validate()
        {
            return !_isNull && Value != null;
        }

        /// <summary>
        /// The text a spinner shows: the placeholder's message, or the value's own text.
        /// </summary>
        public override string ToString()
        {
            return _isNull ? _message : Value?.ToString();
        }
    }
}
