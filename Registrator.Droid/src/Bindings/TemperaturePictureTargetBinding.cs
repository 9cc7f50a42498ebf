namespace Registrator.Droid.Bindings
{
    using MvvmCross.Binding;
    using System;
    using Droid.Customs;
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>
    /// Привязка состояния температуры канала к визуализации.
    /// </summary>
    internal class TemperaturePictureTargetBinding : MvxTargetBinding
    {
        private readonly ValueChangePicture _view;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TemperaturePictureTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public TemperaturePictureTargetBinding(ValueChangePicture target) : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // The value is cast to StateEnum, so the source must provide that enum or a boxed
            // value of it. A boxed int would throw on the cast.
            var b = (ValueChangePicture.StateEnum)value;
            _view.State = b;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
