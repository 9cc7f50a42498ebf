namespace Registrator.Droid.Bindings
{
    using Android.Views;
    using MvvmCross.Binding;
    using System;
    using Android.App;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка выбранного значения в спиннере.
    /// </summary>
    public class SpinnerSelectedTargetBinding : MvxTargetBinding
    {
        private readonly View _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SpinnerSelectedTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public SpinnerSelectedTargetBinding(View target)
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
            // The value must be a boolean. True selects the highlighted spinner background and
            // false the normal one.
            if ((bool)value == true)
            {
                // A new drawable is loaded from the application context on every change.
                _view.Background = Application.Context.GetDrawable(Resource.Drawable.spinner_logger_select);
            }
            else
            {
                _view.Background = Application.Context.GetDrawable(Resource.Drawable.spinner_logger);
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
