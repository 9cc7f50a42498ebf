/*
 * Shows the input module settings screen as a fragment placed in the content frame under the main
 * view model and bound to its own view model. On creation it inflates the bound layout and gives
 * its recycler list a vertical linear layout manager. Without a layout manager a RecyclerView lays
 * out and draws no items.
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
    internal class ModulesInputSettingView : MvxFragment<ModulesInputSettingViewModel>
    {
        #region Переопределяемые методы

        /// <inheritdoc />
        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
        {
            base.OnCreateView( inflater, container, savedInstanceState );
            //Разметка основного экрана
            var layoutMainWindow = this.BindingInflate( Resource.Layout.modules_input_settings, container, false );

            //Настраиваем список настроек модулей входов
            var listModulesInputs = layoutMainWindow.FindViewById<MvxRecyclerView>( Resource.Id.recyclerModulesInputSetting );
            var lm = new LinearLayoutManager( Context );
            listModulesInputs.SetLayoutManager( lm );

            return layoutMainWindow;
        }

        #endregion

    }
}
