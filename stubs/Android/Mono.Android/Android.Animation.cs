// Stand-in for Mono.Android's Android.Animation (Android is the host and is not on this machine): a value
// animator that keeps its settings and running state; Start shows the first value (one Update) and no frames
// follow, since nothing is drawn here.
using System;

namespace Android.Animation
{
    public interface ITypeEvaluator
    {
    }

    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
    }

    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public class ValueAnimator : Java.Lang.Object
    {
        public const int Infinite = -1;

        private readonly Java.Lang.Object[] values;

        private ValueAnimator(Java.Lang.Object[] values)
        {
            this.values = values;
        }

        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params Java.Lang.Object[] values) => new ValueAnimator(values);

        public long Duration { get; private set; } = 300;

        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;

        public int RepeatCount { get; set; }

        public bool IsRunning { get; private set; }

        public Java.Lang.Object AnimatedValue { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void Start()
        {
            IsRunning = true;
            AnimatedValue = values != null && values.Length > 0 ? values[0] : null;
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public void Cancel()
        {
            IsRunning = false;
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}
