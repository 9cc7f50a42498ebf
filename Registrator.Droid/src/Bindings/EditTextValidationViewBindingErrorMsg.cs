namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Droid.Customs;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка ValidationView сообщения об ошибке.
    /// </summary>
    internal class EditTextValidationViewBindingErrorMsg : MvxTargetBinding
    {
        /// <inheritdoc/>
        protected ValidationView View
        {
            // The target is expected to be a ValidationView. For any other type View is null and
            // SetValue throws.
            get { return this.Target as ValidationView; }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextValidationViewBindingErrorMsg"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextValidationViewBindingErrorMsg(ValidationView target)
            : base(target)
        {
        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override void SetValue(object value)
        {
            // A null value clears the message text.
            View.ErrorMsg.Text = (string)value;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(string);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
