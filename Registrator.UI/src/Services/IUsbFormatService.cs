/*
 * Single method that opens a settings screen tied to USB formatting.
 */
namespace Registrator.UI.Services
{
    public interface IUsbFormatService
    {
        void OpenSettings();
    }
}
