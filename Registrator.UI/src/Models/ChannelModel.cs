/*
 * Holds the displayed state of one measurement channel and raises property-change notifications so
 * bound views refresh. Update copies a core Channel into it, turning warning and alarm flags into
 * 0–2 limit states, error codes into a display string and an error flag, and relay states through
 * the nested ChannelRelayModel. UpdateChannelModel copies only a subset and leaves thresholds and
 * alarm flags untouched. ChannelState is recomputed on each read from the alarm flags and limit
 * states, so every setter feeding it also raises ChannelState. Click commands pass the channel
 * number to RecyclerItem, guarded by a per-instance flag.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.UI.ViewModels;

namespace Registrator.UI.Models
{
    /// <summary>
    /// Модель данных отображения канала
    /// </summary>
    public class ChannelModel : MvxNotifyPropertyChanged
    {
        private int _id;
        private int _number;
        private string _name;
        private int _upperLimitState;
        private int _lowerLimitState;
        private string _measureType;
        private bool _writeToDb;
        private string _color;
        private ChannelRelayModel _relays;
        private bool _hasAlarms;
        private bool _hasUnreadAlarms;
        private bool _communicationErrors;
        private string _value;
        /// <summary>
        /// Each threshold pair keeps the enable flag in Key and the limit in Value, as Update fills
        /// them from the channel settings; a disabled pair is rendered as "----".
        /// </summary>
        private KeyValuePair<bool, double> _warningMax;
        private KeyValuePair<bool, double> _warningMin;
        private KeyValuePair<bool, double> _alarmMax;
        private KeyValuePair<bool, double> _alarmMin;
        /// <summary>
        /// Receives the click callbacks from the commands below; the parameterless constructor
        /// leaves it null, so it must be assigned before either command runs.
        /// </summary>
        public IRecyclerItem RecyclerItem;
        /// <summary>
        /// Set by the first click and cleared only by the constructors, so OpenChannelCommand
        /// forwards at most one click per instance; the copy constructor carries the flag over to
        /// the copy.
        /// </summary>
        private bool _clickEvent;

        #region Value

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                // IsUse is derived from Id, so it has to be re-announced here or bindings to it
                // would keep showing the old value.
                RaisePropertyChanged(() => IsUse);
                RaisePropertyChanged(() => Id);
            }
        }
        /// <summary>
        /// True only while Id is zero.
        /// </summary>
        public bool IsUse => Id == 0;
        public int Number
        {
            get => _number;
            set
            {
                if (_number == value) return;
                _number = value;
                RaisePropertyChanged(() => Number);
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        /// <summary>
        /// 0 - нормальное <br/>
        /// 1 - предупреждение <br/>
        /// 2 - авария
        /// </summary>
        public int UpperLimitState
        {
            get => _upperLimitState;
            set
            {
                if (_upperLimitState == value) return;
                _upperLimitState = value;
                // ChannelState is computed from this value, so its notification is raised
                // alongside; LowerLimitState, HasAlarms and HasUnreadAlarms do the same.
                RaisePropertyChanged(() => ChannelState);
                RaisePropertyChanged(() => UpperLimitState);
            }
        }
        /// <summary>
        /// 0 - нормальное <br/>
        /// 1 - предупреждение <br/>
        /// 2 - авария
        /// </summary>
        public int LowerLimitState
        {
            get => _lowerLimitState;
            set
            {
                if (_lowerLimitState == value) return;
                _lowerLimitState = value;
                RaisePropertyChanged(() => ChannelState);
                RaisePropertyChanged(() => LowerLimitState);
            }
        }
        public string MeasureType
        {
            get => _measureType;
            set
            {
                if (string.Equals(_measureType, value)) return;
                _measureType = value;
                RaisePropertyChanged(() => MeasureType);
            }
        }
        public bool WriteToDb
        {
            get => _writeToDb;
            set
            {
                if (_writeToDb == value) return;
                _writeToDb = value;
                RaisePropertyChanged(() => WriteToDb);
            }
        }
        public string Color
        {
            get => _color;
            set
            {
                if (string.Equals(_color, value)) return;
                _color = value;
                RaisePropertyChanged(() => Color);
            }
        }
        public ChannelRelayModel Relays
        {
            get => _relays;
            set
            {
                if (Equals(_relays, value)) return;
                _relays = value;
                RaisePropertyChanged(() => Relays);
            }
        }
        /// <summary>
        /// 0 - нормальное<br/>
        /// 1 - предупреждение<br/>
        /// 2 - авария<br/>
        /// 3 - непрочитанная авария<br/>
        /// </summary>
        public int ChannelState => GetChannelState();
        public bool HasAlarms
        {
            get => _hasAlarms;
            set
            {
                if (_hasAlarms == value) return;
                _hasAlarms = value;
                RaisePropertyChanged(() => ChannelState);
                RaisePropertyChanged(() => HasAlarms);
            }
        }
        public bool HasUnreadAlarms
        {
            get => _hasUnreadAlarms;
            set
            {
                if (_hasUnreadAlarms == value) return;
                _hasUnreadAlarms = value;
                RaisePropertyChanged(() => ChannelState);
                RaisePropertyChanged(() => HasUnreadAlarms);
            }
        }
        public bool CommunicationErrors
        {
            get => _communicationErrors;
            set
            {
                if (_communicationErrors == value) return;
                _communicationErrors = value;
                RaisePropertyChanged(() => CommunicationErrors);
            }
        }
        public string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value)) return;
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public KeyValuePair<bool, double> WarningMax
        {
            get => _warningMax;
            set
            {
                // The pair comparison checks both the flag and the number, so toggling only the
                // enable flag with the same limit still counts as a change; ShowWarningMax depends
                // on this pair and is raised too.
                if(Equals(_warningMax, value)) return;
                _warningMax = value;
                RaisePropertyChanged(() => ShowWarningMax);
                RaisePropertyChanged(() => WarningMax);
            }
        }
        public KeyValuePair<bool, double> WarningMin
        {
            get => _warningMin;
            set
            {
                if (Equals(_warningMin, value)) return;
                _warningMin = value;
                RaisePropertyChanged(() => ShowWarningMin);
                RaisePropertyChanged(() => WarningMin);
            }
        }
        public KeyValuePair<bool, double> AlarmMax
        {
            get => _alarmMax;
            set
            {
                if (Equals(_alarmMax, value)) return;
                _alarmMax = value;
                RaisePropertyChanged(() => ShowAlarmMax);
                RaisePropertyChanged(() => AlarmMax);
            }
        }
        public KeyValuePair<bool, double> AlarmMin
        {
            get => _alarmMin;
            set
            {
                if (Equals(_alarmMin, value)) return;
                _alarmMin = value;
                RaisePropertyChanged(() => ShowAlarmMin);
                RaisePropertyChanged(() => AlarmMin);
            }
        }
        /// <summary>
        /// An enabled pair shows its limit formatted with the current culture, while a disabled one
        /// shows "----" whatever its number: (true, 12.5) shows the formatted 12.5, (false, 12.5)
        /// shows "----".
        /// </summary>
        public string ShowWarningMax => WarningMax.Key ? WarningMax.Value.ToString() : "----";
        public string ShowWarningMin => WarningMin.Key ? WarningMin.Value.ToString() : "----";
        public string ShowAlarmMax => AlarmMax.Key ? AlarmMax.Value.ToString() : "----";
        public string ShowAlarmMin => AlarmMin.Key ? AlarmMin.Value.ToString() : "----";
        #endregion

        #region Event

        public void NewChannelCommand()
        {
            // Unlike OpenChannelCommand, this ignores the flag and always forwards the click, then
            // marks the instance as clicked.
            _clickEvent = true;
            RecyclerItem.OnClick((int)Number);
        }

        public void OpenChannelCommand()
        {
            // After the first call, or after NewChannelCommand, later calls return here without
            // notifying RecyclerItem.
            if (_clickEvent) return;
            _clickEvent = true;
            RecyclerItem.OnClick((int)Number);
        }
        #endregion

        /// <summary>
        /// All four thresholds start disabled, so every Show property reads "----" until real
        /// settings arrive through Update.
        /// </summary>
        public ChannelModel(int number, IRecyclerItem recyclerItem)
        {
            Number = number;
            Relays = new ChannelRelayModel();
            RecyclerItem = recyclerItem;
            _clickEvent = false;
            WarningMax = new KeyValuePair<bool, double>(false, 0);
            AlarmMax = new KeyValuePair<bool, double>(false, 0);
            WarningMin = new KeyValuePair<bool, double>(false, 0);
            AlarmMin = new KeyValuePair<bool, double>(false, 0);
        }

        /// <summary>
        /// Leaves Number at 0 and RecyclerItem null; RecyclerItem must be set before the click
        /// commands are used.
        /// </summary>
        public ChannelModel()
        {
            Relays = new ChannelRelayModel();
            _clickEvent = false;
            WarningMax = new KeyValuePair<bool, double>(false, 0);
            AlarmMax = new KeyValuePair<bool, double>(false, 0);
            WarningMin = new KeyValuePair<bool, double>(false, 0);
            AlarmMin = new KeyValuePair<bool, double>(false, 0);
        }

        /// <summary>
        /// Создание копии модели
        /// </summary>
        /// <param name="model"></param>
        public ChannelModel(ChannelModel model)
        {
            Name = model.Name;
            Id = model.Id;
            Number = model.Number;
            UpperLimitState = model.UpperLimitState;
            LowerLimitState = model.LowerLimitState;
            CommunicationErrors = model.CommunicationErrors;
            Value = model.Value;
            WriteToDb = model.WriteToDb;
            MeasureType = model.MeasureType;
            // A new relay model is built so that later relay updates on the copy and on the source
            // do not affect each other.
            Relays = new ChannelRelayModel
            {
                Relay1 = model.Relays.Relay1,
                Relay2 = model.Relays.Relay2,
                Relay3 = model.Relays.Relay3,
                Relay4 = model.Relays.Relay4
            };
            Color = model.Color;
            WarningMax = new KeyValuePair<bool, double>(model.WarningMax.Key, model.WarningMax.Value);
            WarningMin = new KeyValuePair<bool, double>(model.WarningMin.Key, model.WarningMin.Value);
            AlarmMax = new KeyValuePair<bool, double>(model.AlarmMax.Key, model.AlarmMax.Value);
            AlarmMin = new KeyValuePair<bool, double>(model.AlarmMin.Key, model.AlarmMin.Value);
            HasAlarms = model.HasAlarms;
            HasUnreadAlarms = model.HasUnreadAlarms;
            // Unlike Relays, the click target is the same object for the copy and the source.
            RecyclerItem = model.RecyclerItem;
            _clickEvent = model._clickEvent;
        }

        /// <summary>
        /// Checks run in priority order: unread alarms give 3, read alarms give 2, a warning on
        /// either limit gives 1, otherwise 0. For example, HasAlarms true with UpperLimitState 1
        /// gives 2. A limit state of 2 adds nothing here; only the alarm flags produce 2 or 3.
        /// </summary>
        private int GetChannelState()
        {
            if (HasUnreadAlarms) return 3;
            if (HasAlarms && !HasUnreadAlarms) return 2;
            if (LowerLimitState == 1 || UpperLimitState == 1) return 1;
            return 0;
        }
        /// <summary>
        /// Refreshes every displayed field from a core channel; setters skip unchanged values, so
        /// only real changes are announced to the view.
        /// </summary>
        public void Update(Channel core)
        {
            Name = core.Name;
            Id = core.Id;
            Number = core.Number;
            UpperLimitState = BoolStateToInt(core.IsWarningMax, core.IsAlarmMax);
            LowerLimitState = BoolStateToInt(core.IsWarningMin, core.IsAlarmMin);
            CommunicationErrors = ErrorConvert(core.ErrorCode);
            Value = ValueConvert(core.Value,core.ErrorCode,core.ExistData);
            WriteToDb = core.IsRecord;
            MeasureType = core.MeasureType;
            // Relays are updated in place rather than replaced, so the Relays reference stays the
            // same and only the individual relay properties raise changes.
            Relays.Update(core.RelaysState);
            Color = core.Color;
            WarningMax = new KeyValuePair<bool, double>(core.Settings.WarningMaxEnable, core.Settings.WarningMaxValue);
            WarningMin = new KeyValuePair<bool, double>(core.Settings.WarningMinEnable, core.Settings.WarningMinValue);
            AlarmMax = new KeyValuePair<bool, double>(core.Settings.AlarmMaxEnable, core.Settings.AlarmMaxValue);
            AlarmMin = new KeyValuePair<bool, double>(core.Settings.AlarmMinEnable, core.Settings.AlarmMinValue);
            HasAlarms = core.HasAlarms;
            HasUnreadAlarms = core.HasUnreadedAlarms;
            // Raised once more unconditionally so ChannelState is re-read even when none of its
            // inputs changed.
            RaisePropertyChanged(() => ChannelState);

        }
        /// <summary>
        /// Static form of Update for an existing model; it stops after Color, so the thresholds,
        /// HasAlarms and HasUnreadAlarms keep their earlier values and ChannelState is announced
        /// only through the limit-state setters.
        /// </summary>
        public static void UpdateChannelModel(ChannelModel ui, Channel core)
        {
            ui.Name = core.Name;
            ui.Id = core.Id;
            ui.Number = core.Number;
            ui.UpperLimitState = BoolStateToInt(core.IsWarningMax, core.IsAlarmMax);
            ui.LowerLimitState = BoolStateToInt(core.IsWarningMin, core.IsAlarmMin);
            ui.CommunicationErrors = ErrorConvert(core.ErrorCode);
            ui.Value = ValueConvert(core.Value, core.ErrorCode, core.ExistData);
            ui.WriteToDb = core.IsRecord;
            ui.MeasureType = core.MeasureType;
            ui.Relays.Update(core.RelaysState);
            ui.Color = core.Color;
        }

        /// <summary>
        /// Alarm outranks warning: warning true with alarm true gives 2, warning true with alarm
        /// false gives 1, and both false give 0.
        /// </summary>
        private static int BoolStateToInt(bool isWarning, bool isAlarm)
        {
            if(isAlarm) return 2;
            return isWarning ? 1 : 0;
        }

        /// <summary>
        /// With no error the raw value is shown only when data exists, otherwise "----". The
        /// controller, connection and init-timeout errors also show "----". Any other error shows
        /// "E." plus its numeric enum value, so a code whose underlying value is 7 becomes "E.7".
        /// </summary>
        private static string ValueConvert(string coreValue,CommunicationErrors error,bool existData)
        {
            switch (error)
            {
                case Registrator.Core.Communication.CommunicationErrors.None:
                    return existData ? coreValue : "----";
                case Registrator.Core.Communication.CommunicationErrors.SetsControllerIsUndefined:
                case Registrator.Core.Communication.CommunicationErrors.ConnectionError:
                case Registrator.Core.Communication.CommunicationErrors.InitTimeout:
                    return "----";
                default:
                    return "E." + error.ToString("D");
            }
        }

        /// <summary>
        /// Any code other than None sets the error flag, including the three codes that
        /// ValueConvert renders as "----".
        /// </summary>
        private static bool ErrorConvert(CommunicationErrors error)
        {
            return error != Registrator.Core.Communication.CommunicationErrors.None;
        }
    }
}
