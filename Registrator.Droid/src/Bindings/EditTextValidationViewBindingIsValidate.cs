namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Droid.Customs;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка ValidationView состояния окраски.
    /// </summary>
    internal class EditTextValidationViewBindingIsValidate : MvxTargetBinding
    {
        /// <summary>
        /// Получить представление привязки.
        /// </summary>
        protected ValidationView View
        {
            get
            {
                // If the target is not a ValidationView, this returns null and SetValue throws.
                return this.Target as ValidationView;
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextValidationViewBindingIsValidate"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextValidationViewBindingIsValidate(ValidationView target)
            : base(target)
        {
        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override void SetValue(object value)
        {
            // The value must be a boolean. A null value throws on the cast.
            View.SetValidate((bool)value);
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
