/*
 * Devices screen view model with no state or behaviour of its own.
 */
using MvvmCross.ViewModels;

namespace Registrator.UI.ViewModels
{
    public class DevicesViewModel : MvxViewModel
    {
        public DevicesViewModel()
        {
        }
    }
}
