/*
 * Shows the file-explorer view model in an MvvmCross dialog with a transparent window and a
 * drawable background on the layout. The dialog ignores both back and touches outside it, so
 * closing it is left to code outside this fragment. The files list is an MvxRecyclerView that gets
 * a vertical LinearLayoutManager during view creation.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;
using System.ComponentModel;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register("DialogFileExplorerView")]
    class DialogFileExplorerView : MvxDialogFragment<DialogFileExplorerViewModel>
    {
        /// <summary>
        /// Held for the lifetime of the fragment; it is replaced each time the view is created.
        /// </summary>
        private LinearLayoutManager _layoutManager;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.DialogFileExplorerView, null);
            view.Background = this.Resources.GetDrawable(Resource.Drawable.velisy_knopka, Application.Context.Theme);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.files_recycler_view);
            // A RecyclerView lays out no rows without a layout manager. This one is vertical and
            // not reversed, so the first file is at the top.
            _layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(_layoutManager);
            // Cancelable false blocks the back button, and the following line blocks touches
            // outside the dialog; both are needed to keep it open.
            Cancelable = false;
            Dialog.SetCanceledOnTouchOutside(false);
            return view;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
