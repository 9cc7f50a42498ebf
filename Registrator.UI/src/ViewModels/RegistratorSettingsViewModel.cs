/*
 * Lets a user with registrator-management permission change the device settings. Load copies the
 * settings facade into the properties while _isLoading is set, so the setters and the poll-period
 * handler do not write those values back. Each edit made through Apply is written to the facade,
 * and the settings that differ afterwards go to the event journal. The commands check permission,
 * and USB presence where needed, before opening a dialog; every dialog reports back through Close,
 * which acts on the result's runtime type. Import takes two Close calls: the first stores the
 * chosen file in _importFile, and a yes answer keyed "import_config" runs Import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.Core.Helpers;
using Registrator.Core.Service;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.Core.Users;
using Registrator.DAL.Sync;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// The registrator settings page: device name, poll period, export format, export of channel
    /// groups, date and time, and export/import of the configuration on the USB stick. Each change
    /// is applied at once and written to the event journal.
    /// </summary>
    public class RegistratorSettingsViewModel : MvxViewModel, IToolbar, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly ISettingsFacade _settingsFacade;
        private readonly IRegistratorManager _registratorManager;
        private readonly IUsbFacade _usbFacade;
        private readonly ITimeService _timeService;
        private readonly IRegistratorEventLog _registratorEventLog;
        private readonly IUserManager _userManager;

        private string _deviceName;
        private bool _isGroupRecord;
        private string _dateString;
        private string _password;
        private bool _isLoading;

        public RegistratorSettingsViewModel(ICustomNavigation navigationService, ISettingsFacade settingsFacade,
            IRegistratorManager registratorManager, IUsbFacade usbFacade, ITimeService timeService,
            IRegistratorEventLog registratorEventLog, IUserManager userManager)
        {
            _navigationService = navigationService;
            _settingsFacade = settingsFacade;
            _registratorManager = registratorManager;
            _usbFacade = usbFacade;
            _timeService = timeService;
            _registratorEventLog = registratorEventLog;
            _userManager = userManager;

            IntervalCall = new ValidationObject<int>(true);
            IntervalCall.Validations.Add(new RequestPeriodRule());
            // Only a valid value typed by the user is saved and journaled; the _isLoading check
            // stops the assignment made in Load from being written back.
            IntervalCall.ValueChange += (sender, value) =>
            {
                if (!_isLoading && IntervalCall.IsValid)
                    Apply(() => _settingsFacade.SetRequestPeriod(value));
            };

            // The Close switch below handles a SpinnerObject<SaveFormatModel> result as the new
            // export format.
            FormatItems = new SpinnerModel<SaveFormatModel>(navigationService, this, "Формат хранения данных");
            // Load runs last because it fills IntervalCall and FormatItems, which must already
            // exist.
            Load();
        }

        /// <summary>
        /// Read from the current user on every call, so every check uses whoever is logged in at
        /// that moment.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanRegistratorManagment;

        public string DeviceName
        {
            get => _deviceName;
            private set
            {
                // The ordinal comparison skips PropertyChanged when the text is the same.
                if (string.Equals(_deviceName, value, StringComparison.Ordinal)) return;
                _deviceName = value;
                RaisePropertyChanged(() => DeviceName);
            }
        }

        /// <summary>
        /// Poll period in seconds (RequestPeriodRule: 10 to 600); a valid value is saved at once.
        /// </summary>
        public ValidationObject<int> IntervalCall { get; }

        public SpinnerModel<SaveFormatModel> FormatItems { get; }

        public SaveFormatModel SelectedFormat => FormatItems.SelectedItem.Value;

        /// <summary>
        /// Export of channel groups.
        /// </summary>
        public bool IsGroupRecord
        {
            get => _isGroupRecord;
            set
            {
                if (_isGroupRecord == value) return;
                _isGroupRecord = value;
                RaisePropertyChanged(() => IsGroupRecord);
                // While loading, only the property and the UI change; after loading, the setting
                // is saved and the USB group channel is started or stopped to match it.
                if (!_isLoading)
                {
                    _settingsFacade.SetExportChannelGroupsEnabled(value);
                    if (value) _usbFacade.StartGroupChannel(); else _usbFacade.StopGroupChannel();
                }
            }
        }

        public string DateString
        {
            get => _dateString;
            private set
            {
                if (string.Equals(_dateString, value, StringComparison.Ordinal)) return;
                _dateString = value;
                RaisePropertyChanged(() => DateString);
            }
        }

        /// <summary>
        /// Password of the configuration file, used for both export and import.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal)) return;
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private void Load()
        {
            _isLoading = true;
            // _isLoading stays set from here until the last assignment, so none of these setters
            // persist anything.
            DeviceName = _settingsFacade.DeviceName;
            IntervalCall.Value = _settingsFacade.RequestPeriod;
            // The format list is rebuilt from every ExportFileFormat value, and the saved format
            // is then looked up by value; FirstOrDefault gives null when none matches.
            FormatItems.ReplaceAll(Enum.GetValues(typeof(ExportFileFormat)).Cast<ExportFileFormat>()
                .Select(x => new SaveFormatModel(x)).ToList());
            FormatItems.SelectedItem = FormatItems.Items.FirstOrDefault(x => x.Value.Format == _settingsFacade.ExportFileFormat);
            IsGroupRecord = _settingsFacade.ExportChannelGroupsEnabled;
            // The date text is captured once here and does not tick; it changes again only after a
            // clock change or the next Load.
            DateString = DateTime.Now.ToString("HH:mm dd.MM.yyyy");
            // The password is cleared on every load, including the reload after an import.
            Password = "";
            _isLoading = false;
        }

        /// <summary>
        /// Captures the facade's current values, with the time passed in separately so that a clock
        /// change can appear as a difference.
        /// </summary>
        private RegistratorSettingsHelper.RegistratorSettingsState State(DateTime time)
        {
            return new RegistratorSettingsHelper.RegistratorSettingsState(_settingsFacade.DeviceName, time,
                _settingsFacade.ExportFileFormat, _settingsFacade.RequestPeriod,
                _settingsFacade.ExportChannelGroupsEnabled, _settingsFacade.Archiving);
        }

        /// <summary>
        /// Runs the change and logs what it changed; newTime is given only when the clock is set.
        /// </summary>
        private void Apply(Action change, DateTime? newTime = null)
        {
            // One now is used for both snapshots unless newTime is given, so only the time set in
            // Close can differ. Renaming the device compares two states with the same time and
            // logs only the name. Setting 12:00 at 11:30 compares 11:30 with 12:00 and logs the
            // time change as well. If change throws, nothing is logged. If no setting differs,
            // nothing is logged.
            var now = DateTime.Now;
            var oldState = State(now);
            change();
            var changes = RegistratorSettingsHelper.CheckChanges(oldState, State(newTime ?? now));
            if (changes.Any())
                _registratorEventLog.LogSettingsChanged(changes);
        }

        private bool CheckPermission()
        {
            if (HavePermission) return true;
            // The caller stops whenever this returns false, after the user has been shown the
            // message dialog.
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocaleByUser()));
            return false;
        }

        private MvxRelayCommand _editNameCommand;
        public IMvxCommand EditNameCommand => _editNameCommand ?? (_editNameCommand = new MvxRelayCommand(() =>
        {
            if (!CheckPermission()) return;
            _navigationService.Navigate<NameDialogViewModel, NameDialogModel>(new NameDialogModel(
                NameDialogModel.NameDialogType.Device, DeviceName, name =>
                {
                    Apply(() => _settingsFacade.SetDeviceName(name));
                    // The name shown is read back from the facade, not taken from the dialog, so
                    // the page shows what was actually stored.
                    DeviceName = _settingsFacade.DeviceName;
                }));
        }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _editDateTimeCommand;
        public IMvxCommand EditDateTimeCommand => _editDateTimeCommand ?? (_editDateTimeCommand = new MvxRelayCommand(() =>
        {
            if (!CheckPermission()) return;
            // The dialog starts at the current time and returns the chosen DateTime to Close.
            _navigationService.Navigate<DialogDateTimeViewModel, DateTimeDialogModel>(new DateTimeDialogModel(this, DateTime.Now));
        }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _exportConfigCommand;
        public IMvxCommand ExportConfigCommand => _exportConfigCommand ?? (_exportConfigCommand = new MvxRelayCommand(() =>
        {
            if (!CheckPermission() || !CheckUsb()) return;
            _navigationService.Navigate<NameDialogViewModel, NameDialogModel>(new NameDialogModel(
                NameDialogModel.NameDialogType.File, DeviceName, name =>
                {
                    // The file goes in the USB root under the typed name plus
                    // SettingsSyncManager.FileExt; a null password is sent as an empty string, and
                    // the result is shown to the user with its error code on failure.
                    var fileName = Path.Combine(_usbFacade.UsbPath, name + "." + SettingsSyncManager.FileExt);
                    var result = _settingsFacade.Export(fileName, Password ?? "");
                    ShowMessage(result.IsError
                        ? $"Ошибка экспорта конфигурации, код ошибки: {result.ErrorCode}"
                        : "Конфигурация сохранена на USB-носитель");
                }));
        }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _importConfigCommand;
        public IMvxCommand ImportConfigCommand => _importConfigCommand ?? (_importConfigCommand = new MvxRelayCommand(() =>
        {
            if (!CheckPermission() || !CheckUsb()) return;
            // When the facade returns no Data, the list is empty. Each item's id is its position
            // in files, so the index the spinner returns maps straight back to the path passed on
            // to Close.
            var files = _settingsFacade.GetConfigFiles(_usbFacade.UsbPath).Data ?? new string[0];
            _navigationService.Navigate<DialogSpinnerViewModel, DialogSpinnerModel>(new DialogSpinnerModel("Файл конфигурации",
                files.Select((x, i) => new DialogSpinnerItemModel(i, Path.GetFileNameWithoutExtension(x), false)).ToList(),
                index => Close(new FileItemModel(files[index], Path.GetFileName(files[index]), 0, null))));
        }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _backCommand;
        public IMvxCommand BackCommand => _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
        {
            _navigationService.NavigateToMain();
        }, TimeSpan.FromSeconds(1)));

        private bool CheckUsb()
        {
            if (_usbFacade.IsUsbAvailable) return true;
            ShowMessage("USB-носитель не подключен");
            return false;
        }

        private void ShowMessage(string message)
        {
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(message));
        }

        /// <summary>
        /// Results of the dialogs this page opens: the export format, the new date and time, the
        /// configuration file to import, and the answer to the import question.
        /// </summary>
        public void Close(object result)
        {
            // The first case whose type and condition match is used; a result that matches no case
            // is ignored.
            switch (result)
            {
                case Models.Spinner.SpinnerObject<SaveFormatModel> format when format.Validate():
                    if (CheckPermission())
                        Apply(() => _settingsFacade.SetExportFileFormat(format.Value.Format));
                    // The selection is always reset to the facade's format, so a change the user
                    // may not make snaps back to the saved value.
                    FormatItems.SelectedItem = FormatItems.Items.FirstOrDefault(x => x.Value.Format == _settingsFacade.ExportFileFormat);
                    // SelectedFormat is computed from FormatItems, so it needs its own
                    // notification.
                    RaisePropertyChanged(() => SelectedFormat);
                    break;
                case DateTime time:
                    // No permission check here because EditDateTimeCommand checked it before
                    // opening the dialog. The shift is computed before SetTime changes the clock:
                    // choosing 12:00 at 11:30 shifts the data by +30 minutes.
                    Apply(() =>
                    {
                        _timeService.SetMode(false, false);
                        Mvx.IoCProvider.Resolve<IDataControlService>().ShiftByTime(time - DateTime.Now);
                        _timeService.SetTime(time);
                    }, time);
                    DateString = time.ToString("HH:mm dd.MM.yyyy");
                    break;
                case FileItemModel file:
                    // The path is kept until the answer comes back as a separate Close call.
                    _importFile = file.FullName;
                    _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("import_config",
                        "Данные прибора будут удалены и заменены конфигурацией из файла. Продолжить?", this));
                    break;
                // Only a yes to the "import_config" question imports; a no leaves the settings
                // unchanged.
                case KeyValuePair<string, bool> answer when answer.Key == "import_config" && answer.Value:
                    Import(_importFile);
                    break;
            }
        }

        private string _importFile;

        private async void Import(string fileName)
        {
            // Import can replace any setting, so Load re-reads every property from the facade
            // after the import finishes, whether or not it succeeded.
            var result = await _registratorManager.ImportSettings(fileName, Password ?? "");
            Load();
            ShowMessage(result.IsError
                ? $"Ошибка импорта конфигурации, код ошибки: {result.ErrorCode}"
                : "Конфигурация загружена");
        }
    }
}
