/*
 * Colours a channel's layout by alarm state. Setting ChannelStateState runs ChangeStateAnimation.
 * For AlarmNotRead it starts an endless animator that fades the background between the Normal and
 * AlarmRead colours; for every other state it stops that animator and paints one fixed colour. The
 * animator is built once in the constructors and pushes each interpolated colour into the
 * background through AnimatorOnUpdate.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Support.Constraints;
using Android.Support.V4.Content;
using Android.Animation;
using Android.Graphics;
using Android.Views;

namespace Registrator.Droid.Customs
{
    [Register("custom.views.ChannelConstraintLayout")]
    class ChannelConstraintLayout : ConstraintLayout
    {
        public enum ChannelStateEnum
        {
            Good,
            Warning,
            AlarmRead,
            AlarmNotRead
        }
        ValueAnimator _animator;
        
        private ChannelStateEnum _channelStateState;

        /// <summary>
        /// Each assignment reapplies the background, even when the value is unchanged.
        /// </summary>
        public ChannelStateEnum ChannelStateState
        {
            get { return _channelStateState; }
            set
            {
                _channelStateState = value;
                ChangeStateAnimation();
            }
        }

        protected ChannelConstraintLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ChannelConstraintLayout(Context context) : base(context)
        {
            InitAnimation();
        }

        public ChannelConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitAnimation();
        }

        public ChannelConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitAnimation();
        }
        
        private void InitAnimation()
        {
            var startColor = ContextCompat.GetColor(Context, Resource.Color.Normal);
            var endColor = ContextCompat.GetColor(Context, Resource.Color.AlarmRead);
            // ArgbEvaluator blends the two packed ARGB colours channel by channel, so the animated
            // value is a packed colour int.
            _animator = ValueAnimator.OfObject(new ArgbEvaluator(), startColor, endColor);
            _animator.SetDuration(500);
            // Reverse mode with infinite repeats plays forward and then backward forever, so one
            // full pulse from Normal to AlarmRead and back takes 1000 ms.
            _animator.RepeatMode = ValueAnimatorRepeatMode.Reverse;
            _animator.RepeatCount = ValueAnimator.Infinite;
            _animator.Update += AnimatorOnUpdate;
        }

        private void ChangeStateAnimation()
        {
            // The animator is cancelled before any fixed colour is set, because a running animator
            // would overwrite that colour on its next frame.
            if (_animator.IsRunning && _channelStateState != ChannelStateEnum.AlarmNotRead)
            {
                _animator.Cancel();
            }

            // The IsRunning check keeps a repeated AlarmNotRead assignment from restarting the
            // pulse at the start colour.
            if (!_animator.IsRunning && _channelStateState == ChannelStateEnum.AlarmNotRead)
            {
                _animator.Start();
            }

            // AlarmNotRead has no fixed colour here; its background comes only from the animator.
            if (_channelStateState == ChannelStateEnum.AlarmRead)
            {
                SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.AlarmRead)));
            }

            if (_channelStateState == ChannelStateEnum.Warning)
            {
                SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.WarningBackground)));
            }

            if (_channelStateState == ChannelStateEnum.Good)
            {
                SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.Normal)));
            }

        }
        
        private void AnimatorOnUpdate(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            Color animColor = new Color((int) _animator.AnimatedValue);
            this.SetBackgroundColor(animColor);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
        }
    }
}
