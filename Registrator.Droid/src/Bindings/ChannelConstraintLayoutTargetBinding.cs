namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Droid.Customs;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка состояния канала к визуализации.
    /// </summary>
    internal class ChannelConstraintLayoutTargetBinding : MvxTargetBinding
    {
        private readonly ChannelConstraintLayout _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ChannelConstraintLayoutTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public ChannelConstraintLayoutTargetBinding(ChannelConstraintLayout target) : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // The incoming value is cast straight to the enum, so the source must supply a
            // ChannelStateEnum or a boxed value of it. A plain int would make the cast throw, even
            // though TargetType reports int.
            var b = (ChannelConstraintLayout.ChannelStateEnum)value;
            _view.ChannelStateState = b;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
