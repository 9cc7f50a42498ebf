/*
 * Backs the dialog that offers a new build from the server or from a USB drive, each with its own
 * version line, availability flag and button. The constructor reads the update manager's server
 * and USB versions once, formats their labels, and subscribes to NewVersion and LostVersion so
 * later changes rewrite the same properties. Initialize then checks whether each offered build is
 * already downloaded; if so, it switches that button to the install label and sets its flag. A
 * click either closes this dialog and opens the matching download dialog, or, once the build is
 * downloaded, shows a wait dialog, installs the build and closes the application.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Manager;
using Registrator.UI.Commands;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    public class DialogNewUpdateViewModel : MvxViewModel
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUpdateManager _updateManager;
        private readonly IRegistratorManager _registratorManager;

        /// <summary>
        /// Server build shown by this dialog. It is set in the constructor and by OnNewVersion only
        /// when the server reports one, so it stays null if none was ever available. PositiveClick
        /// installs this value.
        /// </summary>
        private DALMELIO.Updater.IUpdateInfo _updateInfo;
        /// <summary>
        /// USB counterpart of _updateInfo, read by UsbPositiveClick. OnLostVersion does not clear
        /// it.
        /// </summary>
        private DALMELIO.Updater.IUpdateInfo _updateInfoOnUsb;

        private string _version;
        public string Version
        {
            get => _version;
            set
            {
                if (string.Equals(_version, value, StringComparison.Ordinal))
                    return;

                _version = value;
                RaisePropertyChanged(() => Version);
            }
        }
        private string _usbVersion;
        public string UsbVersion
        {
            get => _usbVersion;
            set
            {
                if (string.Equals(_usbVersion, value, StringComparison.Ordinal))
                    return;

                _usbVersion = value;
                RaisePropertyChanged(() => UsbVersion);
            }
        }

        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;

                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        private string _positiveText;
        public string PositiveText
        {
            get => _positiveText;
            set
            {
                if (string.Equals(_positiveText, value, StringComparison.Ordinal))
                    return;

                _positiveText = value;
                RaisePropertyChanged(() => PositiveText);
            }
        }
        private string _usbPositiveText;
        public string UsbPositiveText
        {
            get => _usbPositiveText;
            set
            {
                if (string.Equals(_usbPositiveText, value, StringComparison.Ordinal))
                    return;

                _usbPositiveText = value;
                RaisePropertyChanged(() => UsbPositiveText);
            }
        }

        /// <summary>
        /// True once the server build is already on disk. PositiveClick uses it to choose between
        /// opening the download dialog and installing; _isUsbDownload does the same for
        /// UsbPositiveClick.
        /// </summary>
        private bool _isDownload;
        private bool _isUsbDownload;

        /// <summary>
        /// Starts true, so the constructor's assignment of true raises nothing and only a change to
        /// false notifies. ViewAppeared raises both availability flags anyway, so a freshly bound
        /// view reads the current value.
        /// </summary>
        private bool _buildAvailable = true;
        public bool BuildAvailable
        {
            get => _buildAvailable;
            set
            {
                if (_buildAvailable == value)
                    return;

                _buildAvailable = value;
                RaisePropertyChanged(() => BuildAvailable);
                RaisePropertyChanged(() => BuildAvailable);
            }
        }

        private bool _usbBuildAvailable = true;
        public bool UsbBuildAvailable
        {
            get => _usbBuildAvailable;
            set
            {
                if (_usbBuildAvailable == value)
                    return;

                _usbBuildAvailable = value;
                RaisePropertyChanged(() => UsbBuildAvailable);
                RaisePropertyChanged(() => UsbBuildAvailable);
            }
        }

        public DialogNewUpdateViewModel(ICustomNavigation navigationService, IUpdateManager updateManager, IRegistratorManager registratorManager)
        {
            _navigationService = navigationService;
            _updateManager = updateManager;
            _registratorManager = registratorManager;

            PositiveText = "Скачать со сервера";
            UsbPositiveText = "Скачать с накопителя";
            _isDownload = false;
            _isUsbDownload = false;

            // BuildDateTime is taken as seconds after the Unix epoch in UTC. It is converted to
            // local time before being formatted as day.month.year, so a build made shortly before
            // UTC midnight can show the next day in zones east of UTC.
            var baseDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Each source is handled on its own. With no server build the version line shows the
            // absent text and the server button is disabled, while the USB side can still offer
            // its build.
            if (_updateManager.VersionOnServer.isAvailable)
            {
                BuildAvailable = true;

                _updateInfo = _updateManager.VersionOnServer.info;

                var updateBuild = _updateInfo.BuildVersion;
                var updateBuildDateTime = baseDateTime.AddSeconds(_updateInfo.BuildDateTime).ToLocalTime();

                Version = $"Версия на сервере: {updateBuild} ({updateBuildDateTime:dd.MM.yyyy})";
            }
            else
            {
                Version = $"Новая версия на сервере отсутствует";
                BuildAvailable = false;
            }

            if (_updateManager.VersionOnUsb.isAvailable)
            {
                UsbBuildAvailable = true;

                _updateInfoOnUsb = _updateManager.VersionOnUsb.info;

                var usbBuild = _updateInfoOnUsb.BuildVersion;
                var usbBuildDateTime = baseDateTime.AddSeconds(_updateInfoOnUsb.BuildDateTime).ToLocalTime();

                UsbVersion = $"Версия на usb-накопителе: {usbBuild} ({usbBuildDateTime:dd.MM.yyyy})";
            }
            else
            {
                UsbVersion = $"Версия на usb-накопителе: отсутствует";
                UsbBuildAvailable = false;
            }

            // The subscriptions keep the text current while the dialog is open; they are removed
            // when the view is destroyed.
            _updateManager.NewVersion += OnNewVersion;
            _updateManager.LostVersion += OnLostVersion;
        }

        /// <summary>
        /// Handlers are removed only when the view is finishing. A destroy with viewFinishing false
        /// keeps the subscriptions, so this instance keeps receiving version changes.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            if (viewFinishing)
            {
                _updateManager.NewVersion -= OnNewVersion;
                _updateManager.LostVersion -= OnLostVersion;
            }
        }

        /// <summary>
        /// The finalizer repeats the same unsubscription as ViewDestroy.
        /// </summary>
        ~DialogNewUpdateViewModel()
        {
            _updateManager.NewVersion -= OnNewVersion;
            _updateManager.LostVersion -= OnLostVersion;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The isAvailable check comes first, and && short-circuits, so IsDownloaded is only
            // asked about a build the constructor actually stored. When that build is already
            // downloaded, the button switches straight to install and the download dialog is
            // skipped.
            if (_updateManager.VersionOnServer.isAvailable && _updateManager.IsDownloaded(_updateInfo))
            {
                PositiveText = "Установить";
                _isDownload = true;
            }
            if (_updateManager.VersionOnUsb.isAvailable && _updateManager.IsDownloadedFromUsb(_updateInfoOnUsb))
            {
                UsbPositiveText = "Установить";
                _isUsbDownload = true;
            }
        }

        public override void ViewAppeared()
        {
            RaisePropertyChanged(() => BuildAvailable);
            RaisePropertyChanged(() => UsbBuildAvailable);
        }

        /// <summary>
        /// Rereads both sources whenever the manager reports a new version, ignoring the event
        /// argument. For the server it also recomputes _isDownload and the button text, so a build
        /// that arrives already downloaded shows the install label. The USB branch updates only the
        /// version line and flag, leaving _isUsbDownload and the USB button text as they were. A
        /// source that is no longer available is not reset here.
        /// </summary>
        private void OnNewVersion(object sender, DALMELIO.Updater.IUpdateInfo e)
        {
            var baseDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if (_updateManager.VersionOnServer.isAvailable)
            {
                BuildAvailable = true;

                _updateInfo = _updateManager.VersionOnServer.info;
                _isDownload = _updateManager.IsDownloaded(_updateInfo);
                PositiveText = _isDownload ? "Установить" : "Скачать со сервера";

                var updateBuild = _updateInfo.BuildVersion;
                var updateBuildDateTime = baseDateTime.AddSeconds(_updateInfo.BuildDateTime).ToLocalTime();

                Version = $"Версия на сервере: {updateBuild} ({updateBuildDateTime:dd.MM.yyyy})";
                RaisePropertyChanged(() => Version);
            }

            if (_updateManager.VersionOnUsb.isAvailable)
            {
                UsbBuildAvailable = true;

                _updateInfoOnUsb = _updateManager.VersionOnUsb.info;

                var usbBuild = _updateInfoOnUsb.BuildVersion;
                var usbBuildDateTime = baseDateTime.AddSeconds(_updateInfoOnUsb.BuildDateTime).ToLocalTime();

                UsbVersion = $"Версия на usb-накопителе: {usbBuild} ({usbBuildDateTime:dd.MM.yyyy})";
                RaisePropertyChanged(() => UsbVersion);
            }
        }
        /// <summary>
        /// Treats any lost version as the USB build disappearing. Only the USB line and flag
        /// change; the server side and _updateInfoOnUsb stay as they were.
        /// </summary>
        private void OnLostVersion(object sender, DALMELIO.Updater.IUpdateInfo e)
        {
            UsbVersion = $"Версия на usb-накопителе: отсутствует";
            UsbBuildAvailable = false;
            RaisePropertyChanged(() => UsbVersion);
        }

        /// <summary>
        /// Declared async void, so the click handlers return as soon as the first await starts. The
        /// wait dialog is opened with a non-cancelable model, then Install runs on the chosen build
        /// and the application is asked to close. model.Close is reached only after CloseApp on the
        /// registrator manager completes.
        /// </summary>
        private async void CloseApp(DALMELIO.Updater.IUpdateInfo updateInfo)
        {
            var model = new DialogProgressModel(false, "Пожалуйста, подождите...")
            {
            };

            await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(model);

            _updateManager.Install(updateInfo);

            await _registratorManager.CloseApp();

            model.Close();
        }

        /// <summary>
        /// Closes only this dialog; nothing is downloaded or installed.
        /// </summary>
        public void NegativeClick()
        {
            _navigationService.Close(this);
        }

        public void PositiveClick()
        {
            // The button text only changes to install once the current build is downloaded, so
            // before that a click always opens the download dialog.
            if (!_isDownload)
            {
                _navigationService.Close(this);
                // This dialog is closed before the download dialog opens. The download dialog
                // checks VersionOnServer again on its own instead of receiving _updateInfo.
                _navigationService.Navigate<DialogProgressDownloadViewModel>();
            }
            else
            {
                CloseApp(_updateInfo);
            }
        }
        /// <summary>
        /// Makes the same choice as PositiveClick but for the USB build: it either opens the USB
        /// download dialog or installs _updateInfoOnUsb.
        /// </summary>
        public void UsbPositiveClick()
        {
            if (!_isUsbDownload)
            {
                _navigationService.Close(this);
                _navigationService.Navigate<DialogProgressDownloadFromUsbViewModel>();
            }
            else
            {
                CloseApp(_updateInfoOnUsb);
            }
        }
    }
}
