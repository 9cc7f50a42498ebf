/*
 * Animates a ProgressBar between two values by interpolating over the animation's duration, with
 * the secondary progress kept 30 ahead of the primary.
 */
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Support.Constraints;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Graphics;
using Android.Views.Animations;

namespace Registrator.Droid.Customs
{
    public class ProgressBarAnimation : Animation
    {
        private ProgressBar _progress;
        private float _from;
        private float _to;
        private int _direction;
        public ProgressBarAnimation(ProgressBar progress, float from, float to)
        {
            _progress = progress;
            _direction = 1;
            _from = from;
            _to = to;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            base.ApplyTransformation(interpolatedTime, t);
            // Example: from 10 to 90 at interpolatedTime 0.5 gives 10 + 80 * 0.5 = 50, so Progress
            // becomes 50 and SecondaryProgress 80. The int cast drops any fraction.
            float value = _from + (_to - _from) * interpolatedTime;
            _progress.Progress = (int)value;
            _progress.SecondaryProgress = _progress.Progress + 30;
        }
    }
}
