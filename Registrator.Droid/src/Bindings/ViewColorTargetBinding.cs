/*
 * One-way binding that applies a color string from the view model as a background color. SetValue
 * parses the string with Color.ParseColor and ignores null or empty values. The constructor
 * overload chosen at the call site decides the path. A MaterialButton gets a tint over its
 * existing background, and any other View gets its background replaced by a solid color.
 */
using Android.Graphics;
using Android.Support.Design.Button;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace Registrator.Droid.Bindings
{
    /// <summary>
    /// Привязка для Back цвета View.
    /// </summary>
    public class ViewColorTargetBinding : MvxTargetBinding
    {
        /// <summary>
        /// Set only by the View constructor. SetValue uses it only when no MaterialButton is set.
        /// </summary>
        private View _view;
        private MaterialButton _materialButton;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ViewColorTargetBinding"/> класса.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public ViewColorTargetBinding(View target)
            : base(target)
        {
            _view = target;
        }

        /// <inheritdoc/>
        public ViewColorTargetBinding(MaterialButton target)
            : base(target)
        {
            _materialButton = target;
        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override void SetValue(object value)
        {
            if (value != null)
            {
                var s = (string)value;
                if (s != string.Empty)
                {
                    if (_materialButton != null)
                    {
                        // SrcAtop draws the color only over the background's existing pixels. The
                        // button keeps its drawable's shape instead of becoming a filled
                        // rectangle.
                        _materialButton.Background.SetColorFilter(Color.ParseColor(s), PorterDuff.Mode.SrcAtop);
                    }
                    else if (_view != null)
                    {
                        _view.SetBackgroundColor(Color.ParseColor(s));
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(string);

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
