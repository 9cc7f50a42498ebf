namespace Registrator.Droid.Bindings
{
    using Android.Views;
    using Android.Widget;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using MvvmCross.Droid.Support.V7.AppCompat.Widget;
    using System;

    /// <summary>
    /// Привязка свойства привязки для включения/выключения кнопки.
    /// </summary>
    internal class MvxEnableTargetBinding : MvxTargetBinding
    {
        private MvxAppCompatSpinner _spinner;
        /// <summary>
        /// Only the control passed to the constructor is set, and SetValue updates whichever one is
        /// not null.
        /// </summary>
        private CheckBox _checkBox;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MvxEnableTargetBinding"/> класса.
        /// </summary>
        /// <param name="view">Привязка.</param>
        public MvxEnableTargetBinding(MvxAppCompatSpinner view) : base(view)
        {
            _spinner = view;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MvxEnableTargetBinding"/> класса.
        /// </summary>
        /// <param name="view">Привязка.</param>
        public MvxEnableTargetBinding(CheckBox view) : base(view)
        {
            _checkBox = view;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // The value must be a boolean. Only Enabled changes, and visibility stays as it is.
            var ShowCheckBoxes = (bool)value;

            if (_spinner != null)
            {
                _spinner.Enabled = ShowCheckBoxes;
            }

            if (_checkBox != null)
            {
                _checkBox.Enabled = ShowCheckBoxes;
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
