/*
 * Dialog for choosing how channels are displayed. Each choice writes the screen type to the shared
 * group manager, closes the dialog and opens the matching screen: cells open ChannelsViewModel and
 * charts open TrendChannelsViewModel.
 */
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Usb;
using Registrator.UI.Commands;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    public class DialogScreenTypeViewModel : MvxViewModel
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IGroupManager _groupManager;
        private IDialogClose _dialogClose;

        public DialogScreenTypeViewModel(ICustomNavigation navigationService, IGroupManager groupManager)
        {
            _navigationService = navigationService;
            _groupManager = groupManager;

        }

        public override async System.Threading.Tasks.Task Initialize()
        {
        }
        public void SelectCellCommand()
        {
            // The screen type is stored before the close and navigate calls start, so it is
            // already set when the next screen is requested.
            _groupManager.ActualScreenType = ScreenType.Cells;
            _ = _navigationService.Close(this);
            _ = _navigationService.Navigate<ChannelsViewModel>();
        }

        public void SelectChartCommand()
        {
            _groupManager.ActualScreenType = ScreenType.Charts;
            _ = _navigationService.Close(this);
            _ = _navigationService.Navigate<TrendChannelsViewModel>();
        }
    }
}
