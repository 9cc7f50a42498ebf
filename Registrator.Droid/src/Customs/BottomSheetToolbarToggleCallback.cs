using Android.Support.Design.Widget;
using Android.Views;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Customs
{
    /// <summary>
    /// Hands each state change of the menu sheet to the view model, which raises
    /// ChangeFrameMenuColor back to the activity.
    /// </summary>
    public class BottomSheetToolbarToggleCallback : BottomSheetBehavior.BottomSheetCallback
    {
        private readonly MainViewModel _viewModel;

        public BottomSheetToolbarToggleCallback(MainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void OnStateChanged(View bottomSheet, int newState)
        {
            _viewModel.ChangeMenuFrameColor(newState);
        }

        public override void OnSlide(View bottomSheet, float slideOffset)
        {
        }
    }
}
