namespace Registrator.Droid.Bindings
{
    using Android.Views;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;

    /// <summary>
    /// Свойство привязки видимости для bool значений (false = Gone, жесткая автоматическая компоновка мгновенно).
    /// </summary>
    internal class GoneVisibilityTargetBinding : MvxTargetBinding
    {
        private readonly View _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="GoneVisibilityTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public GoneVisibilityTargetBinding(View target)
            : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            var b = (bool)value;

            // Gone removes the view from the layout, so neighbouring views move into its place
            // immediately. Compare this with CustomVisibilityTargetBinding, which uses Invisible.
            _view.Visibility = b ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
