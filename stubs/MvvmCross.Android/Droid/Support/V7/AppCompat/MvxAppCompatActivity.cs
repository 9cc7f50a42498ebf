// Stands in for MvvmCross.Droid.Support.V7.AppCompat (MvvmCross's AppCompat views, not served here): the
// activity base of the app's screens, with its ViewModel (the binding context's DataContext); it reports its
// life to the current-top-activity service.
using Android.OS;
using Android.Support.V7.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public class MvxAppCompatActivity : AppCompatActivity, IMvxAndroidView
    {
        public MvxAppCompatActivity()
        {
            BindingContext = new MvxAndroidBindingContext(() => this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidCurrentTopActivity.Instance.OnCreated(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidCurrentTopActivity.Instance.OnResumed(this);
        }

        protected override void OnDestroy()
        {
            MvxAndroidCurrentTopActivity.Instance.OnDestroyed(this);
            base.OnDestroy();
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
