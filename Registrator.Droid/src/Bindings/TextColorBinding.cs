namespace Registrator.Droid.Bindings
{
    using Android.Graphics;
    using Android.Widget;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;

    /// <summary>
    /// Привязка для left цвета Display.
    /// </summary>
    internal class TextColorBinding : MvxTargetBinding
    {
        private TextView _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TextColorBinding"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public TextColorBinding(TextView target) : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // A null value keeps the current color. Any other value must be a string that
            // Color.ParseColor accepts, such as "#RRGGBB", or the call throws.
            if (value != null)
            {
                _view.SetTextColor(Color.ParseColor((string)value));
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(string);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
