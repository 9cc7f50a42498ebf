// Stands in for MvvmCross.Platforms.Android (MvvmCross's Android platform layer, not served here): the
// current top activity service the app resolves to start intents from. The Mvx activity bases report their
// life to MvxAndroidCurrentTopActivity.Instance; the Setup registers it in the IoC container.
using System.Collections.Generic;
using global::Android.App;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>The live activities in the order they were last resumed; the top one is the last.</summary>
    public sealed class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        private readonly List<Activity> _activities = new List<Activity>();

        private MvxAndroidCurrentTopActivity()
        {
        }

        public static MvxAndroidCurrentTopActivity Instance { get; } = new MvxAndroidCurrentTopActivity();

        public Activity Activity
        {
            get
            {
                lock (_activities)
                {
                    return _activities.Count == 0 ? null : _activities[_activities.Count - 1];
                }
            }
        }

        public void OnCreated(Activity activity) => MoveToTop(activity);

        public void OnResumed(Activity activity) => MoveToTop(activity);

        public void OnDestroyed(Activity activity)
        {
            lock (_activities)
            {
                _activities.Remove(activity);
            }
        }

        private void MoveToTop(Activity activity)
        {
            lock (_activities)
            {
                _activities.Remove(activity);
                _activities.Add(activity);
            }
        }
    }
}
