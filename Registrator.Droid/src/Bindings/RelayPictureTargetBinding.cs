namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Droid.Customs;
    using MvvmCross.Binding.Bindings.Target;
    using Registrator.UI.Models;

    /// <summary>
    /// Привязка состояния реле к визуализации.
    /// </summary>
    internal class RelayPictureTargetBinding : MvxTargetBinding
    {
        private readonly RelayPicture _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RelayPictureTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public RelayPictureTargetBinding(RelayPicture target) : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // The value is cast to UiRelayState, so the source must provide that enum or a boxed
            // value of it. A plain int would throw on the cast.
            var b = (ChannelRelayModel.UiRelayState)value;
            _view.State = b;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
