/*
 * Declares the navigation contract for view models: MvvmCross-style navigation to a view model
 * type (plain, with a presentation bundle, or with a parameter) and closing, plus app-specific
 * back routes picked by the two enums. Each navigate or close call returns a task of bool.
 */
using MvvmCross.ViewModels;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.UI
{
    /// <summary>
    /// Explicit values keep each member's number fixed even if members are reordered.
    /// </summary>
    public enum BackChannelNavigation
    {
        MainPage = 0,
        ChannelPage = 1,
        ChannelSettingsPage = 2,
    }

    public enum BackModuleNavigation
    {
        InputModulesSettingsPage = 0,
        ChannelsSettingPage = 1,
        MainPage = 2,
        OutputModulesSettings = 3,
        RelaySettings = 4,
    }

    public interface ICustomNavigation
    {
        BackChannelNavigation BackChannelNavigation { get; set; }

        void NavigateToMain();
        void ReverseActualScreen();

        string GetScreenNameForButton();

        void BackFromChannel(int channelId);
        void BackFromInputModule(BackModuleNavigation parameter, bool isSave);

        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;
        /// <summary>
        /// The constraint ties TParam to the view model's parameter type, but param itself is typed
        /// object, so the compiler does not check it.
        /// </summary>
        Task<bool> Navigate<TViewModel, TParam>(object param)
            where TViewModel : IMvxViewModel<TParam>;
        Task<bool> Close(IMvxViewModel viewModel,
            CancellationToken cancellationToken = default);
    }
}
