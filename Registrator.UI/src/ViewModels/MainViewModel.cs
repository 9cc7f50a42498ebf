/*
 * Runs the main screen: a clock, the current user's name, the estimated days left on the memory
 * card, and the update and archiving state, plus a menu that opens dialogs and settings pages. The
 * constructor hooks sync-result logging and update notices. ViewCreated subscribes to card and
 * user events and starts two polling loops (the clock every second, card days every 5 seconds),
 * which run until ViewDestroy sets is_cancelUpdater. ViewAppeared and ViewDisappeared attach and
 * detach the alarm handler and keep _isShowed, which decides whether a delayed alarm dialog may
 * still open. Dialogs answer through Close with a key and bool pair, or through OnMsgDialogClosed
 * with a key, and both power-off paths stop updates, stop the card timer and wait for sync before
 * calling the OS.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DALMELIO.Updater;
using Jalmenex.Base;
using Registrator.Core;
using Registrator.Core.Extensions;
using Registrator.Core.Manager;
using Registrator.Core.Service;
using Registrator.Core.Settings;
using Registrator.Core.Users;
using Registrator.Core.Usb;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Timer = System.Timers.Timer;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Services;

#endregion

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Implements IDialogClose so that dialogs opened with this as their target send their answer
    /// back to Close.
    /// </summary>
    public class MainViewModel : MvxViewModel, IDialogClose
    {
        #region vm fields

        private readonly ICustomNavigation _navigationService;
        private readonly IUsbFacade _usbFacade;
        private readonly IManagmentFacade _managmentFacade;
        private readonly ISettingsFacade _settingsFacade;
        private readonly IAlarmManager _alarmManager;
        private readonly IGroupManager _groupManager;
        private readonly IUserManager _userManager;
        private readonly IUpdateManager _updateManager;

        private string _time;
        private string _date;
        /// <summary>
        /// Shared stop flag for both polling loops. ViewCreated sets it to false and ViewDestroy
        /// sets it to true; each loop checks it once per pass.
        /// </summary>
        private bool is_cancelUpdater;
        /// <summary>
        /// Holds -1 while no card is known; OpenUsb does nothing in that state.
        /// </summary>
        private long _usbDays;
        private bool _eventDialogOpen;
        private string _screenType;
        private string _userName;
        private bool _haveUpdate;

        #endregion

        /// <summary>
        /// Time the last alarm dialog was acknowledged. As default(DateTime), it makes the first
        /// gap far larger than 60 seconds, so the first alarm opens its dialog at once.
        /// </summary>
        private DateTime _alarmStep;

        /// <summary>
        /// Keeps ViewAppeared from adding the alarm handler a second time before ViewDisappeared
        /// has removed it.
        /// </summary>
        private bool _isSubscribe;
        /// <summary>
        /// True between ViewAppeared and ViewDisappeared; read after the alarm delay.
        /// </summary>
        private bool _isShowed;
        /// <summary>
        /// Reference point for the 30-minute check in _usbFacade_OnSyncResult.
        /// </summary>
        private DateTime _startTime;

        public MainViewModel(IUsbFacade usbFacade, IGroupManager groupManager, ICustomNavigation customNavigation, IManagmentFacade managmentFacade, ISettingsFacade settingsFacade, IAlarmManager alarmManager, IUserManager userManager, IUpdateManager updateManager)
        {
            _startTime = DateTime.Now;
            _usbFacade = usbFacade;
            _groupManager = groupManager;
            _navigationService = customNavigation;
            _navigationService.NavigateToMain();
            _managmentFacade = managmentFacade;
            _settingsFacade = settingsFacade;
            _alarmManager = alarmManager;
            _userManager = userManager;

            _updateManager = Mvx.IoCProvider.GetSingleton<IUpdateManager>();

            _usbFacade.OnSyncResult += _usbFacade_OnSyncResult;
            _usbFacade.OnSyncResultByTimer += _usbFacade_OnSyncResult;

            // Starts as -1 (no card) until Initialize, a polling pass or a card event computes the
            // days.
            UsbDays = -1;
            EventDialogOpen = false;
            _alarmStep = default(DateTime);
            ScreenType = _navigationService.GetScreenNameForButton();

            // This handler only ever sets HaveUpdate to true. The next line picks up a version
            // that was already found before construction.
            updateManager.NewVersion += (obj, updateInfo) =>
            {
                HaveUpdate = true;
            };
            HaveUpdate = updateManager.IsNewVersion;
        }

        /// <summary>
        /// Handles both OnSyncResult and OnSyncResultByTimer. Every result is logged. A successful
        /// sync marks the running version stable only once more than 30 minutes have passed since
        /// construction. Example: constructed at 10:00, an error-free sync at 10:29 is only logged,
        /// while one at 10:31 also calls ThisVersionIsStable.
        /// </summary>
        private void _usbFacade_OnSyncResult(object sender, Result<bool, SyncError> e)
        {
            string l = $"_usbFacade_OnSyncResult: e={e.IsError}; {e.ErrorCode}; {e.Message}";
            Log?.Invoke(this, l);
            if (DateTime.Now > _startTime.AddMinutes(30))
            {
                l = $"_usbFacade_OnSyncResult after 30 minutes: e={e.IsError}; {e.ErrorCode}; {e.Message}";
                Log?.Invoke(this, l);
                if (!e.IsError)
                {
                    Mvx.IoCProvider.Resolve<IActualVersionManager>().ThisVersionIsStable();
                }
            }
        }

        /// <summary>
        /// Runs on every appearance. It reads the archiving flag, starts the updater freeze check
        /// without waiting for it, marks the screen as shown, reinitialises the card if needed,
        /// subscribes to alarms, and checks for a new version 2 seconds later.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            Archiving = _settingsFacade.Archiving;

            CheckUpdaterFreeze();

            _isShowed = true;

            // needReinitUsb is set when the user agreed to open card settings after an
            // unsupported-format prompt. On return, the card is reinitialised only if none is
            // connected yet.
            if (needReinitUsb && _usbFacade.GetConnectedUsb().Data == null)
            {
                await _usbFacade.ReInit();
            }
            // Cleared whatever the outcome, so the reinit is tried at most once per trip to
            // settings.
            needReinitUsb = false;

            if (!_isSubscribe)
            {
                _isSubscribe = true;
                _alarmManager.OnNewAlarm += AlarmManagerOnOnNewAlarm;
            }
			
            await Task.Delay(2000);

            _updateManager.CheckNewVersion(true);
        }

        /// <summary>
        /// async void, so ViewAppeared continues without waiting. When the updater reports a
        /// freeze, the error is reported to crash tracking, then the updater is stopped and started
        /// again with settings resolved from the container.
        /// </summary>
        private async void CheckUpdaterFreeze()
        {
            if (_managmentFacade.IsUpdaterFreeze())
            {
                Crashes.TrackError(new Exception("Updater will be restarted"));
                await _managmentFacade.StopUpdate();
                _managmentFacade.StartUpdate(Mvx.IoCProvider.Resolve<ISettingsFacade>());
            }
        }

        /// <summary>
        /// Clearing _isShowed stops an alarm that is still in its delay from opening a dialog.
        /// Resetting _isSubscribe lets the next ViewAppeared subscribe again.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            _isShowed = false;
            _alarmManager.OnNewAlarm -= AlarmManagerOnOnNewAlarm;
            _isSubscribe = false;
        }

        /// <summary>
        /// Only one alarm dialog is open at a time. Alarms that arrive while it is open are
        /// dropped, not queued. EventDialogOpen is cleared when the dialog answers
        /// "event_read" with true, or when the screen was left before the dialog opened.
        /// </summary>
        private async void AlarmManagerOnOnNewAlarm(object sender, AlarmModel e)
        {
            if (EventDialogOpen)
            {
                return;
            }

            // Set before the delay, so alarms arriving during the wait are dropped as well.
            EventDialogOpen = true;
            // Seconds since the last acknowledgement. Example: acknowledged at 12:00:00, new alarm
            // at 12:00:45.3, so sec is 45.3, 60 - sec is 14.7, and the int cast gives a 14000 ms
            // wait.
            double sec = Math.Abs((DateTime.Now - _alarmStep).TotalSeconds);
            if (sec < 60)
            {
                await Task.Delay((int)(60 - sec) * 1000);
                // If the screen was left during the wait, no dialog opens. EventDialogOpen is then
                // cleared, so later alarms are still handled.
                if (_isShowed)
                {
                    await _navigationService.Navigate<DialogNewEventViewModel, IDialogClose>(this);
                }
                else
                {
                    EventDialogOpen = false;
                }
            }
            else
            {
                // At least 60 seconds have passed since the last acknowledgement, so the dialog
                // opens without waiting.
                await _navigationService.Navigate<DialogNewEventViewModel, IDialogClose>(this);
            }
        }

        /// <summary>
        /// Computes the card days once if a card is present and shows the current user's name. It
        /// also attaches the shutdown timer handler; the timer itself is started only by
        /// TurnOffPower.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            Result<UsbDevice> res = _usbFacade.GetConnectedUsb();

            if (!res.IsError)
            {
                UsbDays = res.Data.FreeSpace.CalculateDays(_managmentFacade, _settingsFacade, _usbFacade);
            }

            UserName = _userManager.ActualUser.Name;

            timer.Elapsed += (sender, e) => { InnerHandleTimer(); };
        }

        #region Commands

        #region Открыть usb вьюмодель

        /// <summary>
        /// Opens card info only while a card is known (UsbDays is not -1). The menu is closed
        /// first.
        /// </summary>
        public IMvxCommand OpenUsb => _openUsbCommand ?? (_openUsbCommand = new MvxRelayCommand(() =>
        {
            if (UsbDays != -1)
            {
                ShouldCloseMenu?.Invoke(this, null);
                _navigationService.Navigate<DialogUsbInfoViewModel>();
            }
        }, TimeSpan.FromSeconds(1)));

        #endregion

        #endregion Commands

        #region Смена размера карты

        /// <summary>
        /// Shared by Changed, Attached and Detached. A null NewUsb means the card is gone, so
        /// UsbDays becomes -1; otherwise the days are recomputed from its free space.
        /// </summary>
        private void UsbFacadeOnChanged(object sender, UsbChangedEventArgs e)
        {
            UsbDevice usb = e.NewUsb;
            UsbDays = usb == null ? -1 : usb.FreeSpace.CalculateDays(_managmentFacade, _settingsFacade, _usbFacade);
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // Each of these subscriptions is removed again in ViewDestroy.
            _usbFacade.Changed += UsbFacadeOnChanged;
            _usbFacade.Attached += UsbFacadeOnChanged;
            _usbFacade.Detached += UsbFacadeOnChanged;
            _usbFacade.AttachError += _usbFacade_AttachError;
            _userManager.ActualUserChanged += UserManagerOnActualUserChanged;

            // Reset so that the loops run again when the view is created after an earlier
            // ViewDestroy.
            is_cancelUpdater = false;

            // Clock loop on a background task. The setters ignore equal strings, so change
            // notifications fire only when the minute or the date actually changes.
            Task.Run(async () =>
            {
                while (!is_cancelUpdater)
                {
                    DateTime now = DateTime.Now;
                    Time = now.ToString("HH:mm");
                    Date = now.ToString("dd.MM.yyyy");
                    await Task.Delay(1000);
                }
            });

            // Card polling loop. It recomputes days every 5 seconds when a card is present. When
            // no card is present it leaves UsbDays as it is; resetting to -1 comes from
            // UsbFacadeOnChanged.
            Task.Run(async () =>
            {
                while (!is_cancelUpdater)
                {
                    Result<UsbDevice> res = _usbFacade.GetConnectedUsb();

                    if (!res.IsError && res.Data != null)
                    {
                        UsbDays = res.Data.FreeSpace.CalculateDays(_managmentFacade, _settingsFacade, _usbFacade);
                    }

                    await Task.Delay(5000);
                }
            });

            // Only the first unread alarm is shown at startup. It passes through the same handler,
            // so the open-dialog and 60-second rules apply to it.
            List<AlarmModel> events = _alarmManager.GetNotReadedAlarms();
            if (events.Any())
            {
                AlarmManagerOnOnNewAlarm(this, events.First());
            }
        }

        private void UserManagerOnActualUserChanged(object sender, User e)
        {
            UserName = e.Name;
        }

        /// <summary>
        /// For an unsupported format, isUsbMessageOpened allows only one prompt at a time. After 5
        /// seconds the card is checked again; if a usable card is connected by then, no prompt is
        /// shown and the flag is cleared. Otherwise the flag stays set until Close receives
        /// "card_not_valid". Any other attach error shows a message each time, with no guard.
        /// </summary>
        private async void _usbFacade_AttachError(object sender, AttachUsbError e)
        {
            if (e == AttachUsbError.FormatNotsupported)
            {
                if (!isUsbMessageOpened)
                {
                    isUsbMessageOpened = true;
                    await Task.Delay(5000);
                    Result<UsbDevice> result = _usbFacade.GetConnectedUsb();
                    if (result.IsError || result.Data == null)
                    {
                        await _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("card_not_valid", "Неподдерживаемый формат карты памяти. Перейти к настройкам?", this));
                    }
                    else
                    {
                        isUsbMessageOpened = false;
                    }
                }
            }
            else
            {
                await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Ошибка подключения карты памяти"));
            }
        }

        /// <summary>
        /// Receives dialog answers. Only KeyValuePair&lt;string, bool&gt; results are handled;
        /// anything else is ignored. Each key is checked independently.
        /// </summary>
        public async void Close(object result)
        {
            if (result is KeyValuePair<string, bool> questionResult)
            {
                if (questionResult.Key == "card_not_valid")
                {
                    isUsbMessageOpened = false;
                    if (questionResult.Value)
                    {
                        // Picked up by the next ViewAppeared, which reinitialises the card if none
                        // is connected.
                        needReinitUsb = true;
                        Mvx.IoCProvider.Resolve<IUsbFormatService>().OpenSettings();
                    }
                }

                if (questionResult.Key == "reboot")
                {
                    // The progress dialog stays up while updates stop and the card sync finishes,
                    // and it is closed before the user is logged out and the OS call is made.
                    DialogProgressModel model = new DialogProgressModel(false, "Пожалуйста, подождите...", "");
                    await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(model);

                    await Mvx.IoCProvider.Resolve<IManagmentFacade>().StopUpdate();

                    IUsbFacade usbFacade = Mvx.IoCProvider.Resolve<IUsbFacade>();
                    usbFacade.StopTimer();
                    await usbFacade.WaitSync();

                    model.Close();

                    // A true answer logs out and shuts down after a 1-second pause; a false answer
                    // logs out and reboots at once.
                    if (questionResult.Value)
                    {
                        Mvx.IoCProvider.Resolve<IUserManager>().LogOut();
                        await Task.Delay(1000);
                        Mvx.IoCProvider.Resolve<IOsService>().Shutdown();
                    }
                    else
                    {
                        Mvx.IoCProvider.Resolve<IUserManager>().LogOut();
                        Mvx.IoCProvider.Resolve<IOsService>().Reboot("user action");
                    }
                }

                if (questionResult.Key == "event_read")
                {
                    if (questionResult.Value)
                    {
                        // Starts the 60-second gap that AlarmManagerOnOnNewAlarm enforces before
                        // the next alarm dialog.
                        _alarmStep = DateTime.Now;
                        EventDialogOpen = false;
                    }
                }
            }
        }

        #endregion

        #region Пользовательские свойства

        /// <summary>
        /// Written only by the clock loop. All the string setters here compare ordinally and skip
        /// the notification when the value is unchanged.
        /// </summary>
        public string Time
        {
            get => _time;
            private set
            {
                if (string.Equals(_time, value, StringComparison.Ordinal))
                {
                    return;
                }

                _time = value;

                RaisePropertyChanged(() => Time);
            }
        }

        public string Date
        {
            get => _date;
            private set
            {
                if (string.Equals(_date, value, StringComparison.Ordinal))
                {
                    return;
                }

                _date = value;

                RaisePropertyChanged(() => Date);
            }
        }

        /// <summary>
        /// Also raises a change for OpenUsb, so bindings re-read the command whenever the card days
        /// change.
        /// </summary>
        public long UsbDays
        {
            get => _usbDays;
            set
            {
                if (_usbDays == value)
                {
                    return;
                }

                _usbDays = value;

                RaisePropertyChanged(() => OpenUsb);
                RaisePropertyChanged(() => UsbDays);
            }
        }

        /// <summary>
        /// Guards the single alarm dialog: set by AlarmManagerOnOnNewAlarm and cleared by Close or
        /// by the leave-during-wait branch.
        /// </summary>
        public bool EventDialogOpen
        {
            get => _eventDialogOpen;
            set
            {
                if (_eventDialogOpen == value)
                {
                    return;
                }

                _eventDialogOpen = value;

                RaisePropertyChanged(() => EventDialogOpen);
            }
        }

        /// <summary>
        /// Holds the button label from the navigation service; it is re-read after each screen
        /// switch.
        /// </summary>
        public string ScreenType
        {
            get => _screenType;
            set
            {
                if (string.Equals(_screenType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _screenType = value;

                RaisePropertyChanged(() => ScreenType);
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userName = value;

                RaisePropertyChanged(() => UserName);
            }
        }

        public bool HaveUpdate
        {
            get => _haveUpdate;
            set
            {
                if (_haveUpdate == value)
                {
                    return;
                }

                _haveUpdate = value;

                RaisePropertyChanged(() => HaveUpdate);
            }
        }

        #endregion

        #region Comands

        #region Сменить пользователя

        /// <summary>
        /// Closes the menu, then opens the login dialog.
        /// </summary>
        public IMvxCommand ChangeUserCommand => _changeUserCommand ?? (_changeUserCommand = new MvxRelayCommand(() =>
        {
            ShouldCloseMenu?.Invoke(this, null);
            _navigationService.Navigate<DialogLoginViewModel>();
        }, TimeSpan.FromSeconds(1)));

        #endregion

        #region Сменить тип экрана

        /// <summary>
        /// Switches the screen first, then re-reads the label so the button shows the state after
        /// the switch.
        /// </summary>
        public IMvxCommand ChangeScreenTypeCommand => _changeScreenTypeCommand ?? (_changeScreenTypeCommand = new MvxRelayCommand(() =>
        {
            ShouldCloseMenu?.Invoke(this, null);
            _navigationService.ReverseActualScreen();
            ScreenType = _navigationService.GetScreenNameForButton();
        }, TimeSpan.FromSeconds(2)));

        #endregion

        #region Открыть обновление

        /// <summary>
        /// Unlike the other menu commands, this one does not raise ShouldCloseMenu.
        /// </summary>
        public IMvxCommand OpenUpdateCommand => _openUpdateCommand ?? (_openUpdateCommand = new MvxRelayCommand(() =>
        {
            _navigationService.Navigate<DialogNewUpdateViewModel>();
        }, TimeSpan.FromSeconds(2)));

        #endregion

        #region Открыть журнал событий

        public IMvxCommand OpenEventLogCommand => _openEventLogCommand ?? (_openEventLogCommand = new MvxRelayCommand(() =>
        {
            ShouldCloseMenu?.Invoke(this, null);
            _navigationService.Navigate<EventLogsViewModel>();
        }, TimeSpan.FromSeconds(1)));

        #endregion

        #region Выключить устройство

        public IMvxCommand PowerOffCommand => _powerOffCommand ?? (_powerOffCommand = new MvxRelayCommand(() =>
        {
            ShouldCloseMenu?.Invoke(this, null);
            // Asks about power with the key "reboot". The answer goes to Close because this is
            // passed as the target.
            _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("reboot", "Завершение работы", "Выключение", "Перезагрузка", this));
        }, TimeSpan.FromSeconds(1)));

        #endregion

        #region CloseNavigation

        public IMvxCommand CloseNavigationCommand => _closeNavigationCommand ?? (_closeNavigationCommand = new MvxRelayCommand(() =>
        {
            ShouldCloseMenu?.Invoke(this, null);
        }, TimeSpan.FromSeconds(1)));

        #endregion

        /// <summary>
        /// Passes the state number on to the view through ChangeFrameMenuColor.
        /// </summary>
        public void ChangeMenuFrameColor(int newState)
        {
            ChangeFrameMenuColor?.Invoke(this, newState);
        }

        #endregion

        /// <summary>
        /// Stops both polling loops; each stops after its current delay, so within about 1 or 5
        /// seconds. It also removes the subscriptions made in ViewCreated. The alarm handler is
        /// removed in ViewDisappeared instead.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            is_cancelUpdater = true;
            _usbFacade.Changed -= UsbFacadeOnChanged;
            _usbFacade.Attached -= UsbFacadeOnChanged;
            _usbFacade.Detached -= UsbFacadeOnChanged;
            _usbFacade.AttachError -= _usbFacade_AttachError;
            _userManager.ActualUserChanged -= UserManagerOnActualUserChanged;
            base.ViewDestroy(viewFinishing);
        }

        #region Private fields

        private MvxRelayCommand _openUsbCommand;
        /// <summary>
        /// Set in Close when the user chose to open card settings; consumed by ViewAppeared.
        /// </summary>
        private bool needReinitUsb;
        /// <summary>
        /// Limits unsupported-format prompts to one at a time; cleared by the 5-second recheck or
        /// by Close.
        /// </summary>
        private bool isUsbMessageOpened;
        private MvxRelayCommand _changeUserCommand;
        private IMvxCommand _changeScreenTypeCommand;
        private MvxRelayCommand _openUpdateCommand;
        private IMvxCommand _openEventLogCommand;
        private IMvxCommand _powerOffCommand;
        private IMvxCommand _closeNavigationCommand;
        private IMvxCommand _openDeviceSettingCommand;
        private IMvxCommand _openInputModulesSettingCommand;
        private IMvxCommand _openOutputModulesSettingCommand;
        private IMvxCommand _openChannelsSettingCommand;
        private IMvxCommand _openRegisterSettingCommand;
        private IMvxCommand _openNetworkSettingCommand;
        private IMvxCommand _openUserSettingCommand;

        #endregion

        /// <summary>
        /// Raised by most menu commands just before or after navigating, so the view can close its
        /// menu.
        /// </summary>
        public event EventHandler ShouldCloseMenu;
        public event EventHandler<int> ChangeFrameMenuColor;

        /// <summary>
        /// Receives the sync-result text from _usbFacade_OnSyncResult.
        /// </summary>
        public event EventHandler<string> Log;

        #region OpenDeviceSetting

        /// <summary>
        /// Each settings command is created once, on first access, and routes to OpenNewPage with
        /// its page type.
        /// </summary>
        public IMvxCommand OpenDeviceSettingCommand => _openDeviceSettingCommand ?? (_openDeviceSettingCommand = new MvxRelayCommandAsync(OpenNewPage<DevicesSettingsViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region OpenInputModulesSetting

        public IMvxCommand OpenInputModulesSettingCommand => _openInputModulesSettingCommand ?? (_openInputModulesSettingCommand = new MvxRelayCommandAsync(OpenNewPage<ModulesInputSettingViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region OpenOutputModulesSetting

        public IMvxCommand OpenOutputModulesSettingCommand => _openOutputModulesSettingCommand ?? (_openOutputModulesSettingCommand = new MvxRelayCommandAsync(OpenNewPage<ModulesOutputSettingViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region OpenChannelsSetting

        public IMvxCommand OpenChannelsSettingCommand => _openChannelsSettingCommand ?? (_openChannelsSettingCommand = new MvxRelayCommandAsync(OpenNewPage<ChannelsSettingViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region OpenRegisterSetting

        public IMvxCommand OpenRegisterSettingCommand => _openRegisterSettingCommand ?? (_openRegisterSettingCommand = new MvxRelayCommandAsync(OpenNewPage<RegistratorSettingsViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region OpenNetworkSetting

        public IMvxCommand OpenNetworkSettingCommand => _openNetworkSettingCommand ?? (_openNetworkSettingCommand = new MvxRelayCommandAsync(OpenNewPage<NetworkSettingViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region OpenUsersSetting

        public IMvxCommand OpenUsersSettingCommand => _openUserSettingCommand ?? (_openUserSettingCommand = new MvxRelayCommandAsync(OpenNewPage<UsersSettingViewModel>, TimeSpan.FromSeconds(1)));

        #endregion

        #region Общий метод для открытия новых страниц

        /// <summary>
        /// Waits for navigation to finish, pauses 50 ms, and only then raises ShouldCloseMenu.
        /// </summary>
        public async Task OpenNewPage<T>() where T : MvxViewModel
        {
            await _navigationService.Navigate<T>();
            await Task.Delay(50);
            ShouldCloseMenu?.Invoke(this, null);
        }

        #endregion

        #region Архивирование

        private bool _archiving;

        /// <summary>
        /// The getter returns the negation of the stored field, while ArchivingStopped returns the
        /// field itself, so the two always report opposite values. The setter compares against the
        /// raw field.
        /// </summary>
        public bool Archiving
        {
            get
            {
                return !_archiving;
            }
            set
            {
                if (_archiving == value)
                {
                    return;
                }

                _archiving = value;

                RaisePropertyChanged(() => ArchivingStopped);
                RaisePropertyChanged(() => Archiving);
                RaisePropertyChanged(() => Archiving);
                RaisePropertyChanged(() => ArchivingStopped);
            }
        }

        public bool ArchivingStopped
        {
            get
            {
                return _archiving;
            }
        }

        private MvxRelayCommand _archivingCommand;

        /// <summary>
        /// The dialog key follows the stored setting: with archiving on the key is
        /// "pause_archiving", with it off the key is "play_archiving". OnMsgDialogClosed applies
        /// whichever key comes back.
        /// </summary>
        public IMvxCommand ArchivingCommand => _archivingCommand ?? (_archivingCommand = new MvxRelayCommand(() =>
        {
            _navigationService.Navigate<DialogArchivingCommandViewModel, MessageDialogModel>(new MessageDialogModel(_settingsFacade.Archiving?"pause_archiving":"play_archiving", "", "", OnMsgDialogClosed));
        }, TimeSpan.FromSeconds(1)));

        #endregion

        /// <summary>
        /// Acts only on the change from mains to battery; repeated calls are ignored. It starts the
        /// 600-second shutdown timer, closes the menu and shows a shutdown message.
        /// </summary>
        public void TurnOffPower()
        {
            if (!_batteryByPower)
            {
                return;
            }
            _batteryByPower = false;

            timer.Start();

            ShouldCloseMenu?.Invoke(this, null);
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("shutdown", "Сетевое питание отключено", "Выключить", OnMsgDialogClosed));
        }

        /// <summary>
        /// Acts only on the change back to mains: it stops the pending shutdown timer. Repeated
        /// calls are ignored.
        /// </summary>
        public void TurnOnPower()
        {
            if (_batteryByPower)
            {
                return;
            }
            _batteryByPower = true;
            timer.Stop();
        }

        #region Полуавтоматическое выключение

        /// <summary>
        /// 600 seconds is 10 minutes. A System.Timers.Timer repeats by default, so it keeps firing
        /// until stopped.
        /// </summary>
        private readonly Timer timer = new Timer(TimeSpan.FromSeconds(600).TotalMilliseconds);
        /// <summary>
        /// True while on mains power; the screen starts in that state.
        /// </summary>
        private bool _batteryByPower = true;

        /// <summary>
        /// Runs on a timer thread. If mains power has returned, the timer stops; otherwise shutdown
        /// begins. Example: mains lost at 14:00 and not restored, so Shutdown(false) runs at 14:10.
        /// </summary>
        private void InnerHandleTimer()
        {
            if (_batteryByPower)
            {
                timer.Stop();
                return;
            }
            Shutdown(false);
        }

        /// <summary>
        /// force is true when the user confirms from the shutdown dialog, which skips the mains
        /// check. The timer path passes false and stops if mains power came back. The steps run in
        /// this order: stop the timer, show progress, stop updates, stop the card timer, wait for
        /// sync, pause 1 second, close the dialog, then shut down. Unlike the reboot path in Close,
        /// this path does not log the user out.
        /// </summary>
        private async void Shutdown(bool force)
        {
            if (!force)
            {
                if (_batteryByPower)
                {
                    return;
                }
            }
            timer.Stop();
            DialogProgressModel dialog = new DialogProgressModel(false, "Пожалуйста, подождите...", "");
            await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(dialog);
            await Mvx.IoCProvider.Resolve<IManagmentFacade>().StopUpdate();
            IUsbFacade facade = Mvx.IoCProvider.Resolve<IUsbFacade>();
            facade.StopTimer();
            await facade.WaitSync();
            await Task.Delay(1000);
            dialog.Close();
            Mvx.IoCProvider.Resolve<IOsService>().Shutdown();
        }

        /// <summary>
        /// Unknown keys are ignored. For archiving keys, the bound property is updated before
        /// SetArchiving is called with the same value.
        /// </summary>
        private void OnMsgDialogClosed(string key)
        {
            switch (key)
            {
                case "shutdown":
                    Shutdown(true);
                    break;
                case "play_archiving":
                    Archiving = true;
                    _settingsFacade.SetArchiving(true, true);
                    break;
                case "pause_archiving":
                    Archiving = false;
                    _settingsFacade.SetArchiving(false, true);
                    break;
            }
        }
        #endregion
    }
}
