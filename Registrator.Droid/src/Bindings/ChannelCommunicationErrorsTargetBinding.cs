namespace Registrator.Droid.Bindings
{
    using Android.Views;
    using MvvmCross.Binding;
    using System;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка ошибок связи с каналом.
    /// </summary>
    internal class ChannelCommunicationErrorsTargetBinding : MvxTargetBinding
    {
        private readonly View _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ChannelCommunicationErrorsTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Изменяемый объект.</param>
        public ChannelCommunicationErrorsTargetBinding(View target) : base(target)
        {
            _view = target;
        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override void SetValue(object value)
        {
            // The value must be a boolean. A null or any other type makes the cast throw.
            var b = (bool)value;
            // The logic is inverted: false, meaning no error flag, shows the view, and true hides
            // it. Invisible keeps the view's layout space.
            if (!b)
            {
                _view.Visibility = ViewStates.Visible;
            }
            else
            {
                _view.Visibility = ViewStates.Invisible;
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
