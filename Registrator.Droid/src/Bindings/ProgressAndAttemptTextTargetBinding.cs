namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Android.Widget;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка состояния ProgressAndAttempt.
    /// </summary>
    public class ProgressAndAttemptTextTargetBinding : MvxTargetBinding
    {
        private TextView _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProgressAndAttemptTextTargetBinding"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public ProgressAndAttemptTextTargetBinding(TextView target)
            : base(target)
        {
            _view = target;
        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override void SetValue(object value)
        {
            var v = value as string;
            // A null, empty, or non-string value keeps the previous text, so the label is never
            // blanked by this binding.
            if (v != null && v.Length > 0)
            {
                _view.Text = v;
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(string);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
