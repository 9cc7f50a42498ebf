/*
 * Presents the output module settings screen as a fragment hosted in the content frame under the
 * main view model and bound to its own view model. The layout is inflated through the binding
 * context so that its bindings attach to that view model. The recycler list then gets a linear
 * layout manager before the view is returned.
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
    internal class ModulesOutputSettingView : MvxFragment<ModulesOutputSettingViewModel>
    {
        #region Переопределяемые методы

        /// <inheritdoc />
        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
        {
            base.OnCreateView( inflater, container, savedInstanceState );

            //Разметка основного экрана
            var layoutMainWindow = this.BindingInflate( Resource.Layout.modules_output_settings, container, false );

            //Настраиваем список настроек модулей выходов
            var listModulesOutputs = layoutMainWindow.FindViewById<MvxRecyclerView>( Resource.Id.recyclerModulesOutputSetting );
            // Context here is the host activity, which is available because the fragment is
            // already attached when OnCreateView runs.
            var lm = new LinearLayoutManager( Context );
            listModulesOutputs.SetLayoutManager( lm );

            return layoutMainWindow;
        }

        #endregion

    }
}
