/*
 * Presents the relay settings list as a fragment hosted in the content frame under the main view
 * model and bound to its own view model. It inflates the bound layout, then finds the recycler
 * list in it and sets a linear layout manager so that the bound items are laid out in a single
 * vertical column.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation( typeof( MainViewModel ), Resource.Id.content_frame )]
    internal class RelaysSettingView : MvxFragment<RelaysSettingViewModel>
    {
        /// <inheritdoc />
        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
        {
            base.OnCreateView( inflater, container, savedInstanceState );

            //Разметка основного экрана
            var layoutMainWindow = this.BindingInflate( Resource.Layout.relays_setting, container, false );

            //Настраиваем список настроек реле
            var listRelays = layoutMainWindow.FindViewById<MvxRecyclerView>( Resource.Id.recyclerRelaysSetting );
            // A RecyclerView with no layout manager lays out and draws no items, so this must be
            // set before the view is shown.
            var lm = new LinearLayoutManager( Context );
            listRelays.SetLayoutManager( lm );

            return layoutMainWindow;
        }
    }
}
