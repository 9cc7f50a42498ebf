/*
 * One-way binding that switches an EditText between editable and read-only from a view model bool.
 * It can also target the inner Value field of an EditTextValidationView. Each constructor fills
 * one of the two fields, and SetValue applies the same settings to whichever one is set.
 */
namespace Registrator.Droid.Bindings
{
    using Android.Graphics;
    using Android.Views;
    using Android.Widget;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;
    using Droid.Customs;

    /// <summary>
    /// Привязка включения/выключения EditText.
    /// </summary>
    internal class EditTextEnableTargetBinding : MvxTargetBinding
    {
        /// <summary>
        /// Set only by the EditText constructor. It stays null when the binding was built for a
        /// validation view.
        /// </summary>
        private readonly EditText _view;
        /// <summary>
        /// Set only by the EditTextValidationView constructor. The settings are applied to its
        /// Value field.
        /// </summary>
        private readonly EditTextValidationView _validationView;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextEnableTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextEnableTargetBinding(EditText target)
            : base(target)
        {
            _view = target;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextEnableTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextEnableTargetBinding(EditTextValidationView target)
            : base(target)
        {
            _validationView = target;
        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override void SetValue(object value)
        {
            if (_view != null)
            {
                var b = (bool)value;
                _view.Enabled = b;

                // The focus, click, long-click and cursor flags all follow the same bool as
                // Enabled. They are turned on and off together with it.
                _view.Focusable = b;
                _view.Clickable = b;
                _view.FocusableInTouchMode = b;
                _view.SetCursorVisible(b);
                _view.LongClickable = b;
                // Black text marks an editable field and gray text a read-only one.
                _view.SetTextColor(b ? Color.Black : Color.Gray);
            }

            if (_validationView != null)
            {
                var b = (bool)value;
                _validationView.Value.Enabled = b;

                _validationView.Value.Focusable = b;
                _validationView.Value.Clickable = b;
                _validationView.Value.FocusableInTouchMode = b;
                _validationView.Value.SetCursorVisible(b);
                _validationView.Value.LongClickable = b;
                _validationView.Value.SetTextColor(b ? Color.Black : Color.Gray);
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
