// Stands in for MvvmCross.Droid.Support.V7.AppCompat (MvvmCross's AppCompat setup, not served here): the
// Setup base the app's Setup derives from (the phases are run by MvxAndroidSetup.Initialize), and the
// helper that registers AppCompat's own target bindings (those serve layout binding expressions, which this
// stand-in does not evaluate, so it registers none).
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public abstract class MvxAppCompatSetup<TApplication> : MvxAndroidSetup where TApplication : MvxApplication, new()
    {
        protected override MvxApplication CreateApp() => new TApplication();

        protected override IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAppCompatViewPresenter(AndroidViewAssemblies);
    }

    public static class MvxAppCompatSetupHelper
    {
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }
}
