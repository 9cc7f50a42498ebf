using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.UI.ViewModels;

namespace Registrator.UI
{
    /// <summary>
    /// The app's navigation: forwards to the MvvmCross navigation service and knows the screen a
    /// channel or module editor returns to. The main content (tiles or charts) follows the group
    /// manager's ActualScreenType.
    /// </summary>
    public class CustomNavigation : ICustomNavigation
    {
        private readonly IGroupManager _groupManager;
        private readonly IMvxNavigationService _navigationService;

        public CustomNavigation(IGroupManager groupManager, IMvxNavigationService navigationService)
        {
            _groupManager = groupManager;
            _navigationService = navigationService;
        }

        public BackChannelNavigation BackChannelNavigation { get; set; }

        /// <summary>
        /// Shows the content of the current screen type; MainViewModel hosts it. It does not navigate
        /// to MainViewModel itself, since MainViewModel's constructor calls this.
        /// </summary>
        public void NavigateToMain()
        {
            if (_groupManager.ActualScreenType == ScreenType.Charts)
                _navigationService.Navigate<TrendChannelsViewModel>();
            else
                _navigationService.Navigate<ChannelsViewModel>();
        }

        public void ReverseActualScreen()
        {
            _groupManager.ActualScreenType = _groupManager.ActualScreenType == ScreenType.Charts
                ? ScreenType.Cells
                : ScreenType.Charts;
            NavigateToMain();
        }

        /// <summary>
        /// The toggle button names the screen type it switches to.
        /// </summary>
        public string GetScreenNameForButton()
        {
            return (_groupManager.ActualScreenType == ScreenType.Charts ? ScreenType.Cells : ScreenType.Charts).GetLocale();
        }

        public void BackFromChannel(int channelId)
        {
            switch (BackChannelNavigation)
            {
                case BackChannelNavigation.ChannelPage:
                    _navigationService.Navigate<ChannelViewModel, int>(channelId);
                    break;
                case BackChannelNavigation.ChannelSettingsPage:
                    _navigationService.Navigate<ChannelsSettingViewModel>();
                    break;
                default:
                    NavigateToMain();
                    break;
            }
        }

        /// <summary>
        /// Returns to the screen the module editor was opened from, saved or not. The relay list is
        /// shown without a parameter, so it takes its channel from the single model.
        /// </summary>
        public void BackFromInputModule(BackModuleNavigation parameter, bool isSave)
        {
            switch (parameter)
            {
                case BackModuleNavigation.InputModulesSettingsPage:
                    _navigationService.Navigate<ModulesInputSettingViewModel>();
                    break;
                case BackModuleNavigation.OutputModulesSettings:
                    _navigationService.Navigate<ModulesOutputSettingViewModel>();
                    break;
                case BackModuleNavigation.ChannelsSettingPage:
                    _navigationService.Navigate<ChannelsSettingViewModel>();
                    break;
                case BackModuleNavigation.RelaySettings:
                    _navigationService.Navigate<RelaysSettingViewModel>();
                    break;
                default:
                    NavigateToMain();
                    break;
            }
        }

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            return _navigationService.Navigate<TViewModel>(presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TViewModel, TParam>(object param)
            where TViewModel : IMvxViewModel<TParam>
        {
            return _navigationService.Navigate<TViewModel, TParam>((TParam)param);
        }

        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            return _navigationService.Close(viewModel, cancellationToken);
        }
    }
}
