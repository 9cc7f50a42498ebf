namespace Registrator.Droid.Bindings
{
    using Android.Views;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;

    /// <summary>
    /// Свойство привязки видимости для bool значений (false = Invisible, мягкая автоматическая корректная компоновка).
    /// </summary>
    internal class CustomVisibilityTargetBinding : MvxTargetBinding
    {
        /// <summary>
        /// Unlike GoneVisibilityTargetBinding, a hidden view here keeps its space, so the
        /// surrounding layout does not shift.
        /// </summary>
        private readonly View _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CustomVisibilityTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public CustomVisibilityTargetBinding(View target)
            : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // The value must be a boolean. A null or any other type throws.
            var b = (bool)value;
            _view.Visibility = b ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
