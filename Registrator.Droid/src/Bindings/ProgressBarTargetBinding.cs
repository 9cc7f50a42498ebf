namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Android.Widget;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка состояния ProgressBar.
    /// </summary>
    public class ProgressBarTargetBinding : MvxTargetBinding
    {
        private ProgressBar _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProgressBarTargetBinding"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public ProgressBarTargetBinding(ProgressBar target)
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
                // Negative values and non-int values are ignored, and the bar keeps its last
                // progress.
                if (v >= 0)
                {
                    _view.Progress = v;
                }
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
