/*
 * Presents the relay editing screen as a fragment in the main view model's content frame. It
 * inflates the relay_edit layout through the binding context, so the bindings in that layout
 * resolve against the fragment's relay edit view model.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation( typeof( MainViewModel ), Resource.Id.content_frame )]
    internal class RelayEditView : MvxFragment<RelayEditViewModel>
    {
        #region Переопределяемые методы

        /// <inheritdoc />
        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
        {
            base.OnCreateView( inflater, container, savedInstanceState );
            //Разметка основного экрана
            var layoutMainWindow = this.BindingInflate( Resource.Layout.relay_edit, container, false );

            return layoutMainWindow;
        }

        #endregion
    }
}
