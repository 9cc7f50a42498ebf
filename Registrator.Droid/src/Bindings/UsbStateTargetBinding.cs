/*
 * One-way binding that turns a number from the view model into a USB device status indicator on
 * either an ImageView or a TextView. SetValue converts the value to long and picks one of four
 * cases: -1, above 5, 1 to 5, or 0. Each case has its own text and color for a TextView and its
 * own drawable for an ImageView. Any other value, such as -2, leaves the view unchanged.
 */
namespace Registrator.Droid.Bindings
{
    using Android.Graphics;
    using Android.Views;
    using Android.Widget;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;

    /// <summary>
    /// Привязка состояния Usb устройств (прошивки) для отображения индикатора.
    /// </summary>
    internal class UsbStateTargetBinding : MvxTargetBinding
    {
        private readonly ImageView _imageView;
        private readonly TextView _textView;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="UsbStateTargetBinding"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public UsbStateTargetBinding(View target) : base(target)
        {
            // Which field is set follows the runtime type of the target. SetValue skips whichever
            // field is null.
            if (target is ImageView)
            {
                _imageView = target as ImageView;
            }

            if (target is TextView)
            {
                _textView = target as TextView;
            }
        }

        /// <inheritdoc/>
        public override void SetValue(object value)
        {
            // The value may be a boxed int or long; it is converted to long.
            var b = Convert.ToInt64(value);
            // The value -1 shows the text "Отсутствует" in a fixed color, with the unknown
            // drawable.
            if (b == -1)
            {
                if (_textView != null)
                {
                    _textView.Text = "Отсутствует";
                    _textView.SetTextColor(Color.ParseColor("#008F86"));
                }

                if (_imageView != null)
                {
                    _imageView.SetImageResource(Resource.Drawable.unknown);
                    return;
                }
            }
            else if (b > 5)
            {
                if (_textView != null)
                {
                    // Numbers above 999 are capped for display: 1500 is shown as "Ост.дней: 999",
                    // while 42 is shown as "Ост.дней: 42".
                    _textView.Text = "Ост.дней: " + (b > 999 ? 999 : b).ToString();
                    _textView.SetTextColor(Color.White);
                }

                if (_imageView != null)
                {
                    _imageView.SetImageResource(Resource.Drawable.normal);
                    return;
                }
            }
            else if (b > 0 && b <= 5)
            {
                // Values 1 to 5 keep the same day-count text but switch the image to the warning
                // drawable.
                if (_textView != null)
                {
                    _textView.Text = "Ост.дней: " + b.ToString();
                    _textView.SetTextColor(Color.White);
                }

                if (_imageView != null)
                {
                    _imageView.SetImageResource(Resource.Drawable.warning);
                    return;
                }
            }
            else if (b == 0)
            {
                // Zero shows "Заполнено" with the critical drawable.
                if (_textView != null)
                {
                    _textView.Text = "Заполнено";
                    _textView.SetTextColor(Color.White);
                }

                if (_imageView != null)
                {
                    _imageView.SetImageResource(Resource.Drawable.critical);
                    return;
                }
            }
            return;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(int);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
