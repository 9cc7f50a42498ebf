// Stands in for MvvmCross.Droid.Support.V7.AppCompat's view presenter (MvvmCross's Android presenter, not
// served here). For a view model the navigation service hands it, it finds the view class whose generic
// argument is that view model's type (in the given assemblies and the app's loaded ones), creates it, sets
// its ViewModel and runs its life:
// - an activity: created, started and resumed (the activity it is started over is paused and stopped, and
//   finished if it keeps no history);
// - a fragment ([MvxFragmentPresentation]): put into the container view of the activity showing the host
//   view model, replacing the fragments there, through the activity's FragmentManager; when that activity
//   is not shown yet the request waits for it, and the host view model is navigated to unless the host view
//   model's own code is running on this thread (its constructor or Initialize navigating to its content);
// - a dialog fragment: shown over the current activity.
// Then the view model gets ViewCreated and ViewAppeared. Close runs ViewDisappearing, the view's teardown
// (fragments and dialogs of a closing view first), ViewDisappeared and ViewDestroy. The shown views are
// listed in ShownViews; nothing is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    /// <summary>
    /// The real AppCompat presenter starts activities through Android intents and finds views
    /// through MvvmCross's view lookup. This stub instead builds each view itself with Activator
    /// and sets its ViewModel before running its lifecycle calls. It also keeps ShownViews and the
    /// ViewShown and ViewClosed events, which the real presenter does not have.
    /// </summary>
    public class MvxAppCompatViewPresenter : IMvxAndroidViewPresenter
    {
        private readonly object _sync = new object();
        private readonly List<Assembly> _assemblies;
        private readonly List<MvxShownView> _shown = new List<MvxShownView>();
        private readonly List<PendingFragment> _pending = new List<PendingFragment>();
        private readonly Dictionary<Type, Type> _viewTypes = new Dictionary<Type, Type>();
        private int _scannedAssemblyCount = -1;

        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            _assemblies = (androidViewAssemblies ?? Enumerable.Empty<Assembly>()).Distinct().ToList();
        }

        public event EventHandler<MvxShownViewEventArgs> ViewShown;

        public event EventHandler<MvxShownViewEventArgs> ViewClosed;

        public IReadOnlyList<MvxShownView> ShownViews
        {
            get
            {
                lock (_sync)
                {
                    return _shown.ToArray();
                }
            }
        }

        public Task<bool> Show(MvxViewModelRequest request)
        {
            lock (_sync)
            {
                var viewModel = request.ViewModelInstance;
                var viewType = FindViewType(viewModel.GetType())
                               ?? throw new InvalidOperationException($"No view class found for {viewModel.GetType().FullName}");

                if (typeof(DialogFragment).IsAssignableFrom(viewType))
                {
                    ShowDialogFragment(viewType, viewModel);
                }
                else if (typeof(Fragment).IsAssignableFrom(viewType))
                {
                    var attribute = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>()
                                    ?? throw new InvalidOperationException($"{viewType.FullName} has no MvxFragmentPresentation attribute");
                    ShowFragment(new PendingFragment(viewType, viewModel, attribute));
                }
                else if (typeof(Activity).IsAssignableFrom(viewType))
                {
                    ShowActivity(viewType, viewModel);
                }
                else
                {
                    throw new InvalidOperationException($"{viewType.FullName} is not an activity or a fragment");
                }

                return Task.FromResult(true);
            }
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            lock (_sync)
            {
                var entry = _shown.LastOrDefault(e => ReferenceEquals(e.ViewModel, viewModel));
                if (entry == null)
                {
                    return Task.FromResult(_pending.RemoveAll(p => ReferenceEquals(p.ViewModel, viewModel)) > 0);
                }

                CloseEntry(entry);
                return Task.FromResult(true);
            }
        }

        private void ShowActivity(Type viewType, IMvxViewModel viewModel)
        {
            var previous = MvxAndroidCurrentTopActivity.Instance.Activity;
            previous?.PerformPause();
            var previousEntry = _shown.LastOrDefault(e => ReferenceEquals(e.View, previous));
            previousEntry?.ViewModel.ViewDisappearing();

            var activity = (Activity)CreateView(viewType, viewModel);
            var entry = new MvxShownView(MvxViewKind.Activity, activity, viewModel, null, 0) { IsCreating = true };
            _shown.Add(entry);
            try
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            }
            catch
            {
                _shown.Remove(entry);
                throw;
            }

            entry.IsCreating = false;

            if (previous != null)
            {
                previous.PerformStop();
                if (previousEntry != null)
                {
                    previousEntry.IsStopped = true;
                    previousEntry.ViewModel.ViewDisappeared();
                }

                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    if (previousEntry != null)
                    {
                        CloseEntry(previousEntry);
                    }
                    else
                    {
                        previous.Finish();
                        previous.PerformDestroy();
                    }
                }
            }

            // In MvvmCross, the view's own lifecycle methods call ViewCreated and ViewAppeared on
            // its view model. This stub calls them from the presenter once the view is running,
            // and does the same for fragments and dialogs.
            viewModel.ViewCreated();
            viewModel.ViewAppeared();
            ViewShown?.Invoke(this, new MvxShownViewEventArgs(entry));

            foreach (var pending in _pending.Where(p => p.Attribute.ActivityHostViewModelType.IsInstanceOfType(viewModel)).ToList())
            {
                _pending.Remove(pending);
                ShowFragment(pending);
            }
        }

        private void ShowFragment(PendingFragment request)
        {
            var hostType = request.Attribute.ActivityHostViewModelType;
            var host = _shown.LastOrDefault(e => e.Kind == MvxViewKind.Activity && !e.IsStopped && hostType.IsInstanceOfType(e.ViewModel));
            if (host == null || host.IsCreating)
            {
                // Shown once the host activity is; a newer request for the same container takes the older's place.
                _pending.RemoveAll(p => p.Attribute.ActivityHostViewModelType == hostType &&
                                        p.Attribute.FragmentContentId == request.Attribute.FragmentContentId);
                _pending.Add(request);

                // A host view model whose own code is running on this thread (its constructor or Initialize
                // navigating to its content) is on its way to being shown; else the host is navigated to.
                if (host == null && !IsRunningCodeOf(hostType))
                {
                    var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(hostType);
                    if (navigation.IsFaulted)
                    {
                        navigation.GetAwaiter().GetResult();
                    }
                }

                return;
            }

            var activity = host.View as FragmentActivity
                           ?? throw new InvalidOperationException($"{host.View.GetType().FullName} cannot host fragments");
            var containerId = request.Attribute.FragmentContentId;
            var replaced = _shown.Where(e => e.Kind == MvxViewKind.Fragment && e.Host == host &&
                                             ((Fragment)e.View).View?.Parent?.Id == containerId).ToList();
            foreach (var old in replaced)
            {
                CloseChildren(old);
                old.ViewModel.ViewDisappearing();
            }

            var fragment = (Fragment)CreateView(request.ViewType, request.ViewModel);
            var entry = new MvxShownView(MvxViewKind.Fragment, fragment, request.ViewModel, host, containerId);
            var transaction = activity.SupportFragmentManager.BeginTransaction().Replace(containerId, fragment, request.ViewType.Name);
            if (request.Attribute.AddToBackStack)
            {
                transaction.AddToBackStack(request.ViewType.Name);
            }

            transaction.Commit();

            foreach (var old in replaced)
            {
                Forget(old);
            }

            _shown.Add(entry);
            request.ViewModel.ViewCreated();
            request.ViewModel.ViewAppeared();
            ViewShown?.Invoke(this, new MvxShownViewEventArgs(entry));
        }

        private void ShowDialogFragment(Type viewType, IMvxViewModel viewModel)
        {
            var host = _shown.LastOrDefault(e => e.Kind == MvxViewKind.Activity && !e.IsStopped);
            var activity = host?.View as FragmentActivity ?? MvxAndroidCurrentTopActivity.Instance.Activity as FragmentActivity
                           ?? throw new InvalidOperationException($"No activity to show {viewType.Name} over");

            var dialog = (DialogFragment)CreateView(viewType, viewModel);
            var entry = new MvxShownView(MvxViewKind.DialogFragment, dialog, viewModel, host, 0);
            dialog.Show(activity.SupportFragmentManager, viewType.Name);

            _shown.Add(entry);
            viewModel.ViewCreated();
            viewModel.ViewAppeared();
            ViewShown?.Invoke(this, new MvxShownViewEventArgs(entry));
        }

        private void CloseEntry(MvxShownView entry)
        {
            if (!_shown.Contains(entry))
            {
                return;
            }

            CloseChildren(entry);
            if (!entry.IsStopped)
            {
                entry.ViewModel.ViewDisappearing();
            }

            switch (entry.View)
            {
                case DialogFragment dialog:
                    dialog.Dismiss();
                    break;
                case Fragment fragment:
                    fragment.Activity?.SupportFragmentManager.BeginTransaction().Remove(fragment).Commit();
                    break;
                case Activity activity:
                    if (!entry.IsStopped)
                    {
                        activity.PerformPause();
                        activity.PerformStop();
                    }

                    activity.Finish();
                    activity.PerformDestroy();
                    break;
            }

            var wasStopped = entry.IsStopped;
            Forget(entry);

            // The activity below the closed top one comes back.
            if (entry.Kind == MvxViewKind.Activity && !wasStopped)
            {
                var below = _shown.LastOrDefault(e => e.Kind == MvxViewKind.Activity);
                if (below != null && below.IsStopped)
                {
                    var activity = (Activity)below.View;
                    activity.PerformStart();
                    activity.PerformResume();
                    below.IsStopped = false;
                    below.ViewModel.ViewAppeared();
                }
            }
        }

        /// <summary>Closes the fragments and dialogs an activity hosts, or the fragments inside a fragment's view.</summary>
        private void CloseChildren(MvxShownView entry)
        {
            foreach (var child in _shown.Where(e => e != entry && IsChildOf(e, entry)).Reverse().ToList())
            {
                CloseEntry(child);
            }
        }

        private static bool IsRunningCodeOf(Type viewModelType)
        {
            foreach (var frame in new System.Diagnostics.StackTrace(false).GetFrames())
            {
                for (var type = frame.GetMethod()?.DeclaringType; type != null; type = type.DeclaringType)
                {
                    if (viewModelType.IsAssignableFrom(type))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool IsChildOf(MvxShownView candidate, MvxShownView parent)
        {
            if (parent.Kind == MvxViewKind.Activity)
            {
                return candidate.Host == parent;
            }

            var parentView = (parent.View as Fragment)?.View;
            if (candidate.Kind != MvxViewKind.Fragment || parentView == null)
            {
                return false;
            }

            for (View view = ((Fragment)candidate.View).View?.Parent; view != null; view = view.Parent)
            {
                if (view == parentView)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Ends the view model's side of a view already torn down.</summary>
        private void Forget(MvxShownView entry)
        {
            _shown.Remove(entry);
            if (!entry.IsStopped)
            {
                entry.ViewModel.ViewDisappeared();
            }

            entry.ViewModel.ViewDestroy(true);
            ((IMvxAndroidView)entry.View).BindingContext?.ClearAllBindings();
            ViewClosed?.Invoke(this, new MvxShownViewEventArgs(entry));
        }

        private static IMvxAndroidView CreateView(Type viewType, IMvxViewModel viewModel)
        {
            IMvxAndroidView view;
            try
            {
                view = (IMvxAndroidView)Activator.CreateInstance(viewType, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            view.ViewModel = viewModel;
            return view;
        }

        /// <summary>The view class whose generic argument (walking its base types) is the view model type.</summary>
        private Type FindViewType(Type viewModelType)
        {
            if (!_viewTypes.TryGetValue(viewModelType, out var viewType))
            {
                ScanAssemblies();
                _viewTypes.TryGetValue(viewModelType, out viewType);
            }

            return viewType;
        }

        /// <summary>
        /// The real presenter takes view types from the views container filled during setup. This
        /// stub scans non-dynamic loaded assemblies and the given ones, keeping only those that
        /// reference its own assembly, and rescans only when their count changes. The first view
        /// type in ordinal full-name order is kept for each view model type.
        /// </summary>
        private void ScanAssemblies()
        {
            var thisAssembly = typeof(MvxAppCompatViewPresenter).Assembly;
            var assemblies = _assemblies
                .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                .Distinct()
                .Where(a => a == thisAssembly || a.GetReferencedAssemblies().Any(n => n.Name == thisAssembly.GetName().Name))
                .ToList();
            if (assemblies.Count == _scannedAssemblyCount)
            {
                return;
            }

            _scannedAssemblyCount = assemblies.Count;
            var views = assemblies
                .SelectMany(MvxAndroidSetup.LoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMvxAndroidView).IsAssignableFrom(t))
                .OrderBy(t => t.FullName, StringComparer.Ordinal);
            foreach (var type in views)
            {
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    if (baseType.IsGenericType && baseType.GetGenericArguments().Length == 1 &&
                        typeof(IMvxViewModel).IsAssignableFrom(baseType.GetGenericArguments()[0]))
                    {
                        if (!_viewTypes.ContainsKey(baseType.GetGenericArguments()[0]))
                        {
                            _viewTypes.Add(baseType.GetGenericArguments()[0], type);
                        }

                        break;
                    }
                }
            }
        }

        private sealed class PendingFragment
        {
            public PendingFragment(Type viewType, IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
            {
                ViewType = viewType;
                ViewModel = viewModel;
                Attribute = attribute;
            }

            public Type ViewType { get; }

            public IMvxViewModel ViewModel { get; }

            public MvxFragmentPresentationAttribute Attribute { get; }
        }
    }
}
