/*
 * Runs the devices settings screen, whose only behaviour is Back; Back closes this view model
 * through the custom navigation service, and BackCommand wraps it for binding.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Registrator.UI.ViewModels
{
    public class DevicesSettingsViewModel : MvxViewModel
    {
        private readonly ICustomNavigation _navigationService;

        public DevicesSettingsViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// A new command is built on each read.
        /// </summary>
        public IMvxCommand BackCommand => new MvxCommand(async () => { await Back(); });
        public async Task Back()
        {
            await _navigationService.Close(this);
        }
    }
}
