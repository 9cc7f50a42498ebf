// Stands in for MvvmCross.Platforms.Android.Presenters (MvvmCross's Android platform layer, not served
// here): the Android presenter contract. Beyond the core presenter it lists the views it shows (so the host
// and tests can read which screens are up) and raises an event when one is shown or closed.
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
        /// <summary>The views shown and not closed yet, oldest first.</summary>
        IReadOnlyList<MvxShownView> ShownViews { get; }

        /// <summary>Raised after a view is shown and its view model has had ViewCreated and ViewAppeared.</summary>
        event EventHandler<MvxShownViewEventArgs> ViewShown;

        /// <summary>Raised after a view is closed and its view model has had ViewDestroy.</summary>
        event EventHandler<MvxShownViewEventArgs> ViewClosed;
    }

    public enum MvxViewKind
    {
        Activity,
        Fragment,
        DialogFragment,
    }

    /// <summary>One view the presenter shows: the view object, its view model and, for a fragment or dialog, the activity entry that hosts it.</summary>
    public sealed class MvxShownView
    {
        public MvxShownView(MvxViewKind kind, object view, IMvxViewModel viewModel, MvxShownView host, int containerId)
        {
            Kind = kind;
            View = view;
            ViewModel = viewModel;
            Host = host;
            ContainerId = containerId;
        }

        public MvxViewKind Kind { get; }

        public object View { get; }

        public IMvxViewModel ViewModel { get; }

        public MvxShownView Host { get; }

        /// <summary>The container view id of a fragment; 0 for an activity or a dialog.</summary>
        public int ContainerId { get; }

        /// <summary>An activity that another activity has been started over (paused and stopped).</summary>
        public bool IsStopped { get; internal set; }

        internal bool IsCreating { get; set; }

        public override string ToString() => $"{Kind} {View.GetType().Name} ({ViewModel.GetType().Name})";
    }

    public class MvxShownViewEventArgs : EventArgs
    {
        public MvxShownViewEventArgs(MvxShownView view)
        {
            View = view;
        }

        public MvxShownView View { get; }
    }
}
