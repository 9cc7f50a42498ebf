namespace Registrator.Droid.Bindings
{
    using System;
    using MvvmCross.Binding;
    using Droid.Fragments;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка для event вьюшки.
    /// </summary>
    internal class EventViewTargetBinding : MvxTargetBinding
    {
        private EventView _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EventViewTargetBinding"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EventViewTargetBinding(EventView target)
             : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // Values that are not an int, including null, are ignored and the view keeps its
            // previous count.
            if (value is int i)
            {
                _view.Events = i;
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
