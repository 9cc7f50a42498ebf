using System;
using System.IO;
using System.Linq;
using Android.Hardware.Usb;
using AndroidHost;
using Hoho.Android.UsbSerial.Driver;
using IUsbFacade = Registrator.Core.Usb.IUsbFacade;
using Registrator.Core.Users;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;

namespace Registrator.Tests.Jobs.Measuring
{
    /// <summary>The user's steps the measuring tests share.</summary>
    internal static class MeasuringSteps
    {
        /// <summary>The main screen with the admin signed in (the module and channel screens need the admin's rights).</summary>
        public static MainViewModel MainAsAdmin(this AppFixture app)
        {
            var main = app.GoToMain();
            if (app.IoC.Resolve<IUserManager>().ActualUser.Name != AppNavigation.Admin)
            {
                AppFixture.Tap(main.ChangeUserCommand);
                var dialog = app.WaitForShown<DialogLoginViewModel>();
                dialog.SelectedUser = AppNavigation.Admin;
                dialog.Password.Value = AppNavigation.AdminPassword;
                AppFixture.Tap(dialog.SingInCommand);
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "login dialog closed");
            }

            return main;
        }
    }

    /// <summary>
    /// A USB stick plugged in as the host plugs one (stubs/AndroidHost): its mount folder /mnt/media_rw/&lt;uuid&gt;
    /// with a fresh uuid and a mass-storage device through the USB manager; pulled out and its folder removed at
    /// Dispose.
    /// </summary>
    internal sealed class Stick : IDisposable
    {
        private readonly AppFixture app;

        private Stick(AppFixture app, string path)
        {
            this.app = app;
            Path = path;
        }

        public string Path { get; }

        /// <summary>Plugs the stick in and waits until the app uses it.</summary>
        public static Stick Insert(AppFixture app)
        {
            var uuid = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant().Insert(4, "-");
            app.Device.AttachStick(uuid);
            var stick = new Stick(app, System.IO.Path.Combine(AndroidDevice.MediaPath, uuid));
            try
            {
                var usb = app.IoC.Resolve<IUsbFacade>();
                AppFixture.WaitUntil(() => usb.IsUsbAvailable && usb.UsbPath == stick.Path, "the stick in use (the only one under " + AndroidDevice.MediaPath + ")");
                return stick;
            }
            catch
            {
                stick.Dispose();
                throw;
            }
        }

        public void Dispose() => app.Device.DetachStick();
    }

    /// <summary>
    /// A USB-serial adapter plugged in as the host plugs one (stubs/AndroidHost, --serial-port): its line goes to
    /// the given loopback port (the adapter stand-in's forward port, a static the host sets and the adapter reads
    /// when the app opens it, so a test may set it after the start). Pulled out, and the port set back, at Dispose.
    /// </summary>
    internal sealed class SerialAdapter : IDisposable
    {
        private readonly UsbDevice device;
        private readonly int previousPort;

        private SerialAdapter(UsbDevice device, int previousPort)
        {
            this.device = device;
            this.previousPort = previousPort;
        }

        public static SerialAdapter PlugIn(int linePort)
        {
            var adapter = new SerialAdapter(new UsbDevice("/dev/bus/usb/001/022", 0x0001, 0x0001, "Generic", "USB-Serial",
                new UsbInterface(0, UsbClass.VendorSpec, 0, 0,
                    new UsbEndpoint(0x81, UsbAddressing.XferBulk, 512), new UsbEndpoint(0x02, UsbAddressing.XferBulk, 512))),
                UsbSerialPort.ForwardPort);
            UsbSerialPort.ForwardPort = linePort;
            UsbManager.Attach(adapter.device);
            return adapter;
        }

        public void Dispose()
        {
            UsbManager.Detach(device);
            UsbSerialPort.ForwardPort = previousPort;
        }
    }
}
