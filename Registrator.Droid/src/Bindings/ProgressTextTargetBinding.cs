namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Android.Widget;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка состояния ProgressText.
    /// </summary>
    public class ProgressTextTargetBinding : MvxTargetBinding
    {
        private TextView _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProgressTextTargetBinding"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public ProgressTextTargetBinding(TextView target)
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
            if (value is int v)
            {
                // Negative and non-int values leave the previous text in place. For example, 42 is
                // shown as "42%".
                if (v >= 0)
                {
                    _view.Text = v.ToString() + "%";
                }
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
