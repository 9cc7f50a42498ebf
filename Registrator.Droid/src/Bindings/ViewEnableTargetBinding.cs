/*
 * Binds a bool from the view model to a view's enabled state and to all of its interaction flags
 * together, one way, so a disabled view also stops taking focus, clicks and long clicks.
 */
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace Registrator.Droid.Bindings
{
    internal class ViewEnableTargetBinding : MvxTargetBinding
    {
        private readonly View _view;

        public ViewEnableTargetBinding(View target)
            : base(target)
        {
            _view=target;
        }

        public override void SetValue(object value)
        {
            if (_view != null)
            {
                // This unboxing cast throws on null or on any value that is not a bool, so the
                // bound source must yield a bool.
                bool enable = (bool)value;
                _view.Enabled = enable;
                _view.Focusable=enable;
                _view.Clickable = enable;
                _view.FocusableInTouchMode=enable;
                _view.LongClickable = enable;
            }
        }

        public override Type TargetType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
