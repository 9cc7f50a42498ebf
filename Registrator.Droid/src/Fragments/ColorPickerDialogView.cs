/*
 * Shows a colour picker as an MvvmCross dialog fragment. The bound layout is inflated, the dialog
 * window is made transparent, and the layout's recycler view is laid out as a vertical grid of
 * eight columns with an item decoration added.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register(nameof(ColorPickerDialogView))]
    public class ColorPickerDialogView : MvvmCross.Droid.Support.V4.MvxDialogFragment<ColorPickerDialogViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the view returned below is the one inflated with
            // bindings to the view model.
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.frgmt_list_color, null);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView recyclerView = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView);

            GridLayoutManager manager = new GridLayoutManager(Context, 8, LinearLayoutManager.Vertical, false);

            recyclerView.SetLayoutManager(manager);

            // The decoration is given the same 8 as the grid's span count, so the two values are
            // kept equal.
            ChannelOffsetDecoration decor = new ChannelOffsetDecoration(8, 10, true);
            recyclerView.AddItemDecoration(decor);

            return view;
        }
    }
}
