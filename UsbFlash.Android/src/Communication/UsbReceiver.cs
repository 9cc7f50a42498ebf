/*
 * Receives Android USB broadcasts and hands them to a UsbDeviceController. The manifest filter
 * lists only attach and detach, but the permission action is handled as well. Each branch reads
 * the UsbDevice from the intent extras and drops the event when that extra is missing. A granted
 * permission is posted to the application's main-thread synchronization context, while attach and
 * detach call the controller directly on the receiving thread.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;

namespace UsbFlash.Android.Communication
{
    /// <summary>
    /// Используется для отфильтровки системных оповещений о событиях подключения/ отключения/ запроса доступа к Usb-устройству.
    /// </summary>
    [BroadcastReceiver(Enabled = false, Exported = false)]
    [IntentFilter(new string[] { ACTION_USB_DEVICE_ATTACHED, ACTION_USB_DEVICE_DETACHED })]
    public class UsbReceiver : BroadcastReceiver
    {
        #region Fields

        public const string ACTION_USB_DEVICE_ATTACHED = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ACTION_USB_DEVICE_DETACHED = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ACTION_USB_PERMISSION = "android.permission.USB_PERMISSION";

        // Null when the parameterless constructor is used; the attach and detach branches check
        // for that.
        private UsbDeviceController controller;

        #endregion

        #region Constructors

        /// <summary>
        /// Используется для создания фильтраим
        /// </summary>
        public UsbReceiver() { }

        /// <summary>
        /// Создание экземпляра.
        /// </summary>
        /// <param name="controller"></param>
        public UsbReceiver(UsbDeviceController controller) 
        {
            this.controller = controller;
        }

        #endregion

        #region Methods
        #region Public methods

        /// <summary>
        /// Message filter.
        /// </summary>
        /// <param name="context">Application context.</param>
        /// <param name="intent">Intent with message type.</param>
        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            // Actions that match no case are ignored.
            switch (action)
            {
                case ACTION_USB_PERMISSION:
                    var userDevice = intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice;
                    // Permission counts as granted only if the device extra is present and the
                    // granted flag is true; a missing flag reads as false.
                    var hasPermission = intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, defaultValue: false);

                    if (userDevice != null && hasPermission)
                    {
                        // Выделяем главный поток для запуска метода диспетчеризации событий
                        Application.SynchronizationContext.Post(_ =>
                        {
                            // Runs on the main thread after OnReceive has returned, so the
                            // controller sees the grant asynchronously.
                            controller.OnRequestGranted(userDevice);
                        }, null);
                    }

                    break;
                case ACTION_USB_DEVICE_ATTACHED:

                    var attachedDevice = intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice;
                    // Both the device extra and a controller are needed; otherwise the attach is
                    // dropped silently.
                    if (attachedDevice != null && controller != null)
                        controller.OnDeviceAttached(attachedDevice);
                    return;
                case ACTION_USB_DEVICE_DETACHED:

                    var detachedDevice = intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice;
                    if (detachedDevice != null && controller != null)
                        controller.OnDeviceDetached(detachedDevice);
                    return;
            }
        }
        #endregion
        #endregion
    }
}
