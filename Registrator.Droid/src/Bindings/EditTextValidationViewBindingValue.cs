/*
 * Two-way binding between a view model string and the Value EditText inside a ValidationView.
 * AfterTextChanged on that field drives HandleValueChanged, which reports the text to the model;
 * SetValueImpl writes model values back, and Dispose detaches the handler. For a field whose input
 * type is exactly signed decimal, incomplete entries are reported as "0". Under the ru-RU UI
 * culture the model uses commas while the field uses dots.
 */
namespace Registrator.Droid.Bindings
{
    using Android.Text;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;
    using System.Threading;
    using Droid.Customs;

    /// <summary>
    /// Привязка ValidationView значения поля ввода.
    /// </summary>
    internal class EditTextValidationViewBindingValue : MvxConvertingTargetBinding
    {
        /// <summary>
        /// Records that the handler was attached. Dispose then never detaches a handler that
        /// SubscribeToEvents did not add after its null check.
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// Получить представление привязки.
        /// </summary>
        protected ValidationView View
        {
            get { return this.Target as ValidationView; }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextValidationViewBindingValue"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextValidationViewBindingValue(ValidationView target)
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

            // The text is read from the inner Value field, not from the ValidationView itself.
            var text = view.Value.Text;

            // The three flags must match exactly. Any other input type skips both the "0"
            // substitution and the separator change.
            if (view.Value.InputType == (InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal))
            {
                // Text that is empty, or only a sign and/or a separator such as "-" or "+.", maps
                // to "0". This keeps the model supplied with a parsable number while the user is
                // still typing.
                if (text == "-" || text == "" ||
                    text == "." || text == "," ||
                    text == "+," || text == "-," ||
                    text == "+." || text == "-." ||
                    text == "+")
                {
                    FireValueChanged("0");
                    return;
                }
                else if (Thread.CurrentThread.CurrentUICulture.Name == "ru-RU")
                {
                    // Under ru-RU a typed "12.5" is sent to the model as "12,5".
                    FireValueChanged(text.Replace('.', ','));
                    return;
                }
                FireValueChanged(text);
                return;
            }

            FireValueChanged(text);
        }

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        /// <inheritdoc/>
        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
            {
                MvxBindingLog.Error("Error - EditText is null in EditTextValidationView");
                return;
            }

            view.Value.AfterTextChanged += HandleValueChanged;
            _subscribed = true;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(string);

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="target">Привязка.</param>
        /// <param name="value">Значение.</param>
        protected override void SetValueImpl(object target, object value)
        {
            var view = (ValidationView)target;
            if (view == null)
            {
                return;
            }

            // This is the opposite direction: the model's "12,5" is shown as "12.5". The
            // null-conditional operator keeps a null model value as null text instead of calling
            // Replace on it.
            if ((Thread.CurrentThread.CurrentUICulture.Name == "ru-RU") && (view.Value.InputType == (InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal)))
            {
                view.Value.Text = ((string)value)?.Replace(',', '.');
            }
            else
            {
                view.Value.Text = (string)value;
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                var view = View;
                if ((view != null) && (_subscribed))
                {
                    view.Value.AfterTextChanged -= HandleValueChanged;
                    _subscribed = false;
                }
            }
        }
    }
}
