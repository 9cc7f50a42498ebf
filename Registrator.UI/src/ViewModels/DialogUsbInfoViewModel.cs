/*
 * Dialog that shows information about the connected USB drive and lets the user choose a date
 * range before extracting. It implements IDialogClose so that the date-time picker it opens
 * returns the chosen date through Close. The two *Changing flags record which bound the picker is
 * editing. While the view exists it follows USB change, attach and detach events: a new drive
 * refreshes UsbInfo, and no drive closes the dialog. Extract hands the period flag and both bounds
 * to the extract dialog and then closes this one.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Jalmenex.Base;
using Registrator.Core;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using System;
using System.Threading.Tasks;

namespace Registrator.UI.ViewModels
{
    public class DialogUsbInfoViewModel : MvxViewModel, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUsbFacade _usbFacade;

        /// <summary>
        /// UsbInfoModel is built in the constructor from the management, settings and USB facades
        /// and is refreshed through Update.
        /// </summary>
        public UsbInfoModel UsbInfo;

        private DateTime _beginDate;
        private DateTime _endDate;

        /// <summary>
        /// These flags are set by the edit commands and cleared in Close, whatever the outcome.
        /// </summary>
        private bool _beginDateChanging;
        private bool _endDateChanging;

        private string _beginDateString;
        public string BeginDateString
        {
            get => _beginDateString;
            set
            {
                if (Equals(_beginDateString, value))
                    return;

                _beginDateString = value;
                RaisePropertyChanged(() => BeginDateString);
            }
        }

        private string _endDateString;
        public string EndDateString
        {
            get => _endDateString;
            set
            {
                if (Equals(_endDateString, value))
                    return;

                _endDateString = value;
                RaisePropertyChanged(() => EndDateString);
            }
        }

        private bool _enablePeriod;
        public bool EnablePeriod
        {
            get => _enablePeriod;
            set
            {
                if (_enablePeriod == value)
                    return;
                _enablePeriod = value;
                // DisablePeriod is computed from _enablePeriod, so its change is raised together
                // with EnablePeriod's.
                RaisePropertyChanged(() => DisablePeriod);
                RaisePropertyChanged(() => EnablePeriod);
                RaisePropertyChanged(() => DisablePeriod);
            }
        }

        public bool DisablePeriod => _enablePeriod;

        public DialogUsbInfoViewModel(ICustomNavigation navigationService, IUsbFacade usbFacade, IManagmentFacade managmentFacade, ISettingsFacade settingsFacade)
        {
            _navigationService = navigationService;
            _usbFacade = usbFacade;
            UsbInfo = new UsbInfoModel(managmentFacade, settingsFacade, usbFacade);
        }

        public override async Task Initialize()
        {
            var usb = _usbFacade.GetConnectedUsb();

            // If reading the drive reports an error, UsbInfo, the dates and the date strings keep
            // their defaults.
            if (!usb.IsError)
            {
                UsbInfo.Update(usb.Data);
                // The default range starts at midnight six days before today and ends now. For
                // example, at 14:30 the range is 00:00 six days earlier to 14:30 today, shown as
                // "dd/MM/yyyy HH:mm".
                _beginDate = DateTime.Today.AddDays(-6);
                _endDate = DateTime.Now;
                BeginDateString = _beginDate.ToString("dd/MM/yyyy HH:mm");
                EndDateString = _endDate.ToString("dd/MM/yyyy HH:mm");

                // The field is written directly, so no change notification is raised.
                _enablePeriod = false;

            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // All three events share one handler. It is attached here and detached in ViewDestroy,
            // so updates reach the dialog only while its view exists.
            _usbFacade.Changed += UsbOnChanged;
            _usbFacade.Attached += UsbOnChanged;
            _usbFacade.Detached += UsbOnChanged;
        }

        private MvxRelayCommand _editBeginDateCommand;
        public IMvxCommand EditBeginDateCommand
        {
            get
            {
                return _editBeginDateCommand ?? (_editBeginDateCommand = new MvxRelayCommand(() =>
                {
                    _beginDateChanging = true;
                    // Passing this as the picker's IDialogClose routes the chosen date into Close.
                    // The flag set just before tells Close which bound to update.
                    _navigationService.Navigate<DialogDateTimeViewModel, DateTimeDialogModel>(new DateTimeDialogModel(this, _beginDate));
                }, TimeSpan.FromSeconds(1)));
            }
        }

        private MvxRelayCommand _editEndDateCommand;
        public IMvxCommand EditEndDateCommand
        {
            get
            {
                return _editEndDateCommand ?? (_editEndDateCommand = new MvxRelayCommand(() =>
                {
                    _endDateChanging = true;
                    _navigationService.Navigate<DialogDateTimeViewModel, DateTimeDialogModel>(new DateTimeDialogModel(this, _endDate));
                }, TimeSpan.FromSeconds(1)));
            }
        }

        private void UsbOnChanged(object sender, UsbChangedEventArgs e)
        {
            // A null NewUsb means no drive is present, so the dialog closes instead of showing
            // stale data.
            if (e.NewUsb != null)
            {
                UsbInfo.Update(e.NewUsb);
            }
            else
            {
                _navigationService.Close(this);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            _usbFacade.Changed -= UsbOnChanged;
            _usbFacade.Attached -= UsbOnChanged;
            _usbFacade.Detached -= UsbOnChanged;

            base.ViewDestroy(viewFinishing);
        }

        public void CancelCommand()
        {
            _ = _navigationService.Close(this);
        }

        public void ExtractCommand()
        {
            // The drive is checked again before extracting. With no drive, nothing happens and the
            // dialog stays open.
            if (!_usbFacade.GetConnectedUsb().IsError)
            {
                _navigationService.Navigate<DialogExtractUsbViewModel, DialogExtractUsbModel>(new DialogExtractUsbModel(EnablePeriod, _beginDate, _endDate));
                _ = _navigationService.Close(this);
            }
        }

        public void Close(object result)
        {
            // Any result that is not a DateTime, such as a cancel, falls to the else branch, which
            // clears both flags.
            if (result is DateTime)
            {
                var answerDate = (DateTime)result;

                if (_beginDateChanging)
                {
                    _beginDateChanging = false;
                    // A new begin must be no earlier than midnight six days ago, must be earlier
                    // than now, and must be at most five minutes after the current end. Each
                    // rejection shows a message and leaves the begin unchanged.
                    if (answerDate < DateTime.Today - TimeSpan.FromDays(6))
                    {
                        _ = _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Не корректный период"));
                        return;
                    }

                    if (answerDate >= DateTime.Now)
                    {
                        _ = _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Не корректный период"));
                        return;
                    }

                    // For example, with the end at 12:00, a begin of 12:04 is accepted and 12:06
                    // is rejected.
                    if (_endDate < answerDate - TimeSpan.FromMinutes(5))
                    {
                        _ = _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Не корректный период"));
                        return;
                    }

                    _beginDate = answerDate;
                    BeginDateString = _beginDate.ToString("dd/MM/yyyy HH:mm");
                }

                if (_endDateChanging)
                {
                    _endDateChanging = false;
                    // The end may be at most five minutes before the begin. For example, with the
                    // begin at 10:00, an end of 09:56 is accepted and 09:54 is rejected. No upper
                    // limit is checked here.
                    if (answerDate < _beginDate - TimeSpan.FromMinutes(5))
                    {
                        _ = _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Не корректный период"));
                        return;
                    }

                    _endDate = answerDate;
                    EndDateString = _endDate.ToString("dd/MM/yyyy HH:mm");
                }

            }
            else
            {
                _beginDateChanging = false;
                _endDateChanging = false;
            }
        }
    }
}
