/*
 * Lets an MvvmCross one-way binding set an ImageView's picture from an int drawable resource id.
 * SetValue ignores null, values that are not int and ids of zero or less, so the image shown
 * before stays in place.
 */
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace Registrator.Droid.Bindings
{
    internal class ImageSrcTargetBinding : MvxTargetBinding
    {
        private readonly ImageView _view;

        public ImageSrcTargetBinding(ImageView target)
            : base(target)
        {
            _view = target;
        }

        public override void SetValue(object value)
        {
            if (value !=null&&value is int resourceId)
            {
                if (resourceId > 0)
                {
                    _view.SetImageResource(resourceId);
                }
            }
        }

        public override Type TargetType => typeof(int);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
