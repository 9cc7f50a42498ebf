// Stands in for MvvmCross.Droid.Support.V4 (MvvmCross's Android support-library views, not served here): the
// fragment and dialog fragment bases of the app's views, with their ViewModel and binding context (the
// view model is the DataContext; layouts are inflated in the fragment's activity), and the swipe-refresh
// layout the Setup names. The fragments' lifecycle is run by the Android stand-in's FragmentManager.
using Android.Content;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V4
{
    public class MvxFragment : Fragment, IMvxAndroidView
    {
        public MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(() => Context);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxDialogFragment : DialogFragment, IMvxAndroidView
    {
        public MvxDialogFragment()
        {
            BindingContext = new MvxAndroidBindingContext(() => Context);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }
    }

    public class MvxDialogFragment<TViewModel> : MvxDialogFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>Only named by the Setup (its assembly is listed); a plain view group here.</summary>
    public class MvxSwipeRefreshLayout : ViewGroup
    {
        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
