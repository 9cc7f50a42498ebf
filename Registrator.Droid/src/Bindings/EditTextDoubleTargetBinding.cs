/*
 * Two-way binding between a view model string and the text of a numeric EditText.
 * SubscribeToEvents hooks AfterTextChanged, so each edit goes through HandleValueChanged and
 * reaches the view model via FireValueChanged. SetValueImpl writes model values into the field,
 * and Dispose removes the handler. For a signed decimal field under the ru-RU UI culture, the two
 * directions swap separators: the model holds commas and the field holds dots.
 */
namespace Registrator.Droid.Bindings
{
    using Android.Runtime;
    using Android.Text;
    using Android.Widget;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;
    using System.Threading;

    /// <summary>
    /// Привязка для значений типа Double.
    /// </summary>
    internal class EditTextDoubleTargetBinding : MvxConvertingTargetBinding
    {
        /// <summary>
        /// Set only after the handler is attached. Dispose therefore detaches it only when
        /// SubscribeToEvents got past its null check.
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// Получить представление привязки.
        /// </summary>
        protected EditText View
        {
            get { return this.Target as EditText; }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextDoubleTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextDoubleTargetBinding(object target)
            : base(target)
        {
        }

        private void HandleValueChanged(object sender, EventArgs e)
        {
            var view = View;
            if (view == null)
            {
                return;
            }

            // The comparison requires an exact match of all three flags. A field with any other
            // combination of input type flags reports its text unchanged.
            if (view.InputType == (InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal))
            {
                // Partial entries that cannot parse as a number are reported as "0", so the model
                // receives a numeric string while the user is still typing. These are an empty
                // field, a lone sign, a lone separator, or a sign followed by a separator.
                if (view.Text == "-" || view.Text == "" ||
                    view.Text == "." || view.Text == "," ||
                    view.Text == "+," || view.Text == "-," ||
                    view.Text == "+." || view.Text == "-." ||
                    view.Text == "+")
                {
                    FireValueChanged("0");
                    return;
                }
                else if (Thread.CurrentThread.CurrentUICulture.Name == "ru-RU")
                {
                    // Under ru-RU the typed dot becomes a comma for the model, so "3.5" is
                    // reported as "3,5".
                    var s = view.Text.Replace('.', ',');
                    FireValueChanged(s);
                    return;
                }
                FireValueChanged(view.Text);
                return;
            }

            FireValueChanged(view.Text);
        }

        /// <summary>
        /// Указывает, что привязка получает данные.
        /// </summary>
        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        /// <summary>
        /// Привязывает события.
        /// </summary>
        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
            {
                MvxBindingLog.Error("Error - EditText is null in EditTextValidationView");
                return;
            }

            view.AfterTextChanged += HandleValueChanged;
            _subscribed = true;
        }

        public override Type TargetType => typeof(string);

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="target">Привязка.</param>
        /// <param name="value">Значение.</param>
        protected override void SetValueImpl(object target, object value)
        {
            var editText = (EditText)target;

            if (editText == null)
            {
                return;
            }

            // This reverses the conversion in HandleValueChanged. A model value "3,5" is shown as
            // "3.5" in a signed decimal field under ru-RU.
            if ((Thread.CurrentThread.CurrentUICulture.Name == "ru-RU") && (editText.InputType == (InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal)))
            {
                var s = ((string)value).Replace(',', '.');
                editText.Text = s;
            }
            else
            {
                editText.Text = (string)value;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                var view = View;
                // The handler is removed only if _subscribed records that it was added.
                if ((view != null) && (_subscribed))
                {
                    view.AfterTextChanged -= HandleValueChanged;
                    _subscribed = false;
                }
            }
        }
    }
}
