/*
 * Updater over removable storage that is told when the device is detached.
 */
namespace DALMELIO.Updater
{
    public interface IUsbUpdater : IBaseUpdater
    {
        void UsbDetached();
    }
}
