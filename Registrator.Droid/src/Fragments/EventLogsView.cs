/*
 * Hosts the event journal list in the main content frame and redraws it when the view model
 * signals. OnCreateView inflates the bound layout, gives the list a vertical layout and binds
 * Interaction one way from the view model. The Interaction setter moves the Requested handler from
 * the old interaction to the new one, and each request refreshes the whole adapter. OnDestroyView
 * clears Interaction, which detaches the handler as the view is torn down.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Registrator.UI.Interactions;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    /// <summary>
    /// The event journal with its period and filters. The list shows LogItems, which the view model
    /// changes in place and announces through Interaction; each announcement redraws the list.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class EventLogsView : MvxFragment<EventLogsViewModel>
    {
        private MvxRecyclerView _recyclerView;
        private IMvxInteraction<NewEventLogInteraction> _interaction;

        public IMvxInteraction<NewEventLogInteraction> Interaction
        {
            get => _interaction;
            set
            {
                // Unhooking the previous instance first keeps a single subscription, so rebinding
                // adds no duplicate handler.
                if (_interaction != null)
                    _interaction.Requested -= OnInteractionRequested;
                _interaction = value;
                if (_interaction != null)
                    _interaction.Requested += OnInteractionRequested;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the view comes from BindingInflate so its bindings
            // attach to this fragment.
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.event_logs, container, false);
            _recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.event_logs_recycler_view);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            var set = this.CreateBindingSet<EventLogsView, EventLogsViewModel>();
            // One way: the view model supplies the interaction and the fragment never writes it
            // back.
            set.Bind(this).For(v => v.Interaction).To(vm => vm.Interaction).OneWay();
            set.Apply();

            return view;
        }

        private void OnInteractionRequested(object sender, MvxValueEventArgs<NewEventLogInteraction> e)
        {
            // Redraws every row without reading the event value. GetAdapter returns null until an
            // adapter is set, hence the check.
            _recyclerView.GetAdapter()?.NotifyDataSetChanged();
        }

        public override void OnDestroyView()
        {
            // Going through the setter unhooks the handler, so a later request cannot reach the
            // destroyed list.
            Interaction = null;
            base.OnDestroyView();
        }
    }
}
