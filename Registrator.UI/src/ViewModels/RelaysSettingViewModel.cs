/*
 * Lists the relays attached to one channel and lets the user add or edit them. Prepare stores the
 * channel id in the shared single model, and Initialize falls back to that stored id when no
 * nonzero id was passed. Initialize then builds one bindable row per relay, resolving device
 * names, parameter names and threshold text through the management facades. Row clicks travel from
 * RelaySettingModel.EditRelay through OnClick into EditRelayCommand, which opens the relay editor.
 * Adding a relay first checks for a free output parameter, and if there is none it asks through a
 * question dialog whose answer comes back to Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.DAL;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.SingleModel;

namespace Registrator.UI.ViewModels
{
    public class RelaysSettingViewModel : MvxViewModel<int>, IToolbar, IRecyclerItem, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IRelayManagmentFacade _relayManagment;
        private readonly IManagmentFacade _managment;
        private readonly ISingleModel _singleModel;
        private readonly ITemplateManagmentFacade _templateManagment;
        private readonly IUserManager _userManager;
        private int _channelId;

        /// <summary>
        /// Created empty in the constructor and filled by Initialize in relay Number order, so the
        /// list order matches the displayed numbers.
        /// </summary>
        public MvxObservableCollection<RelaySettingModel> RelaysItems;

        private bool canAddRelay;
        /// <summary>
        /// Bound flag that allows adding a relay; the private setter raises a change only when the
        /// value actually flips.
        /// </summary>
        public bool CanAddRelay
        {
            get => canAddRelay;
            private set
            {
                if (canAddRelay == value) return;
                canAddRelay = value;
                RaisePropertyChanged(() => CanAddRelay);
            }
        }

        public RelaysSettingViewModel(ICustomNavigation customNavigation, ISingleModel singleModel,
            IManagmentFacade managment, IRelayManagmentFacade relayManagment,
            ITemplateManagmentFacade templateManagment, IUserManager userManager)
        {
            _navigationService = customNavigation;
            _singleModel = singleModel;
            _managment = managment;
            _relayManagment = relayManagment;
            _templateManagment = templateManagment;
            _userManager = userManager;
            RelaysItems = new MvxObservableCollection<RelaySettingModel>();
        }

        public override void Prepare(int parameter)
        {
            // The id is also pushed into the single model so that a later Initialize without a
            // parameter can recover it.
            _channelId = parameter;
            _singleModel.PutChannelId(_channelId);
        }

        public override async Task Initialize()
        {
            // A zero id, the int default, means no id came through Prepare, so the id kept in the
            // single model is used instead.
            if (_channelId == default)
                _channelId = _singleModel.GetChannelId();

            var dbRelays = _relayManagment.GetRelaysByChannel(_channelId).OrderBy(x => x.Number).ToList();
            // The displayed Number is the row position plus one, not the stored relay number:
            // stored numbers 2, 5 and 7 show as 1, 2 and 3.
            for (int i = 0; i < dbRelays.Count; i++)
            {
                // Fallback name kept when the device lookup reports an error.
                var name = "Ошибка чтения";
                var device = _managment.GetDevice(dbRelays[i].DeviceId);
                if (!device.IsError)
                    name = device.Data.Name;
                RelaysItems.Add(new RelaySettingModel
                {
                    Id = dbRelays[i].Id,
                    Number = i + 1,
                    Name = name,
                    ParameterCode = LocalizeWorker.GetLocale(GetParameterName(dbRelays[i].DeviceId, dbRelays[i].ParameterCode)),
                    Operator = LocalizeWorker.GetLocale(dbRelays[i].Expression.Operator),
                    Value = GetValue(dbRelays[i].Expression.RangeSource, dbRelays[i].Expression.RangeValue),
                    Inversion = LocalizeWorker.GetLocale(dbRelays[i].Expression.Inverse),
                    RecyclerItem = this
                });
            }
            // Adding is allowed only below four relays and only for a user with channel management
            // rights. Three relays with the right gives true, and four relays gives false whatever
            // the right.
            CanAddRelay = RelaysItems.Count < 4 && _userManager.ActualUser.CanChannelManagment;
        }

        /// <summary>
        /// Returns the template's name dictionary for the parameter. If the device lookup, the
        /// template load or the parameter search fails, it returns a one-entry "ru-RU" dictionary
        /// holding the raw code, so LocalizeWorker still has something to show.
        /// </summary>
        Dictionary<string, string> GetParameterName(int deviceId, string parameterCode)
        {
            var device = _managment.GetDevice(deviceId);
            if (!device.IsError)
            {
                // The false argument is passed through to LoadTemplate unchanged.
                var template = _templateManagment.LoadTemplate(device.Data.TemplateCode.FullCode, false);
                if (!template.IsError)
                {
                    var find = template.Data.Parameters.FirstOrDefault(x => x.Code == parameterCode);
                    if (find != null)
                        return find.Name;
                }
            }
            return new Dictionary<string, string> {{ "ru-RU", parameterCode } };
        }

        /// <summary>
        /// Builds the threshold text for a row. For a static value it is the localized source
        /// label, a space and the number, for example label plus " 12.5". For an alarm or warning
        /// bound it is the label followed directly by the channel's current setting, with no space.
        /// </summary>
        string GetValue(RangeSource rangeSource, double staticValue)
        {
            if (rangeSource == RangeSource.StaticValue)
            {
                return $"{LocalizeWorker.GetLocale(rangeSource)} {staticValue}";
            }
            else
            {
                // The channel is fetched on every call, so each non-static row makes its own
                // lookup.
                var channel = _managment.GetChannel(_channelId);
                if (!channel.IsError)
                    switch (rangeSource)
                    {
                        case RangeSource.AlarmMax:
                            return $"{LocalizeWorker.GetLocale(rangeSource)}{channel.Data.Settings.AlarmMaxValue}";
                        case RangeSource.AlarmMin:
                            return $"{LocalizeWorker.GetLocale(rangeSource)}{channel.Data.Settings.AlarmMinValue}";
                        case RangeSource.WarningMax:
                            return $"{LocalizeWorker.GetLocale(rangeSource)}{channel.Data.Settings.WarningMaxValue}";
                        case RangeSource.WarningMin:
                            return $"{LocalizeWorker.GetLocale(rangeSource)}{channel.Data.Settings.WarningMinValue}";
                        // Any range source other than the four bounds handled above falls through
                        // to the error text.
                        default:
                            return "Ошибка";
                    }
            }
            // Reached when the channel lookup fails for a non-static source.
            return "Ошибка";
        }

        private MvxRelayCommand _createNewRelayCommand;
        /// <summary>
        /// The command is built once on first access and cached in the backing field.
        /// </summary>
        public IMvxCommand CreateNewRelayCommand =>
            _createNewRelayCommand = _createNewRelayCommand ??
                                     new MvxRelayCommand(() =>
                                     {
                                         // Only output devices are searched, and the loop stops at
                                         // the first device that still has an unassigned
                                         // parameter.
                                         var devices = _managment.GetDevices(DeviceFilter.Output);
                                         if (!devices.IsError)
                                         {
                                             var has = false;
                                             foreach (var item in devices.Data)
                                             {
                                                 var freeParameters = _managment.GetEmptyParametersByDevice(item.Id).Any();
                                                 if (freeParameters)
                                                 {
                                                     has = true;
                                                     break;
                                                 }
                                             }
                                             if (!has)
                                             {
                                                 // The dialog key "not_module_output" is matched in
                                                 // Close, and passing this makes the dialog report
                                                 // its answer to this view model.
                                                 _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(
                                                    new QuestionDialogModel("not_module_output", "Отсутствуют свободные модули вывода. Добавить модуль?", this));
                                                 return;
                                             }
                                             // A pair with only the channel id opens the relay
                                             // editor for a new relay. If GetDevices reports an
                                             // error, neither dialog nor editor opens.
                                             _navigationService.Navigate<RelayEditViewModel, ChannelRelayPair>(new ChannelRelayPair(_channelId));
                                         }
                                     },
                                     TimeSpan.FromSeconds(1));

        /// <summary>
        /// Handles the question dialog's answer, expected as a key and bool pair. Any other result
        /// type, any other key, or a negative answer does nothing.
        /// </summary>
        public void Close(object result)
        {
            if(result is KeyValuePair<string, bool> data)
            {
                if (data.Key == "not_module_output" && data.Value)
                {
                    // Opens output-module creation, passing RelaySettings as the back target and
                    // -1 as the module argument.
                    _navigationService.Navigate<ModuleOutputEditViewModel, ModuleEditModel>(
                        new ModuleEditModel(BackModuleNavigation.RelaySettings, -1));
                }
            }
        }

        private MvxRelayCommand _backCommand;
        public IMvxCommand BackCommand => _backCommand = _backCommand ??
                                      new MvxRelayCommand(() =>
                                          {
                                              // The shared channel id is cleared before leaving so
                                              // that a later Initialize does not pick up this
                                              // channel.
                                              _singleModel.ClearChannelId();
                                              _navigationService.Navigate<ChannelEditViewModel>();
                                          },
                                          TimeSpan.FromSeconds(1));

        private MvxRelayCommand _editRelayCommand;
        public IMvxCommand EditRelayCommand => _editRelayCommand = _editRelayCommand ??
                                      new MvxRelayCommand(arg =>
                                      {
                                          // The argument must be a boxed int relay Id, which is
                                          // what RelaySettingModel.EditRelay sends; any other type
                                          // makes the cast throw.
                                          _navigationService.Navigate<RelayEditViewModel, ChannelRelayPair>(new ChannelRelayPair(_channelId, (int)arg));
                                      },
                                          TimeSpan.FromSeconds(1));

        /// <summary>
        /// Entry point for row clicks from the list; it simply runs the edit command.
        /// </summary>
        public void OnClick(object arg)
        {
            EditRelayCommand.Execute(arg);
        }
    }

    /// <summary>
    /// Bindable row for one relay. Each setter raises a change only when the value differs, and
    /// string properties compare values ordinally.
    /// </summary>
    public class RelaySettingModel : MvxNotifyPropertyChanged
    {
        private int id;
        public int Id
        {
            get => id;
            set
            {
                if (id == value) return;
                id = value;
                RaisePropertyChanged(() => Id);
            }
        }
        
        private int number;
        public int Number
        {
            get => number;
            set
            {
                if (number == value) return;
                number = value;
                RaisePropertyChanged(() => Number);
            }
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                if (String.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string parameterCode;
        public string ParameterCode
        {
            get => parameterCode;
            set
            {
                if (String.Equals(parameterCode, value, StringComparison.Ordinal)) return;
                parameterCode = value;
                RaisePropertyChanged(() => ParameterCode);
            }
        }

        private string operatorExpression;
        public string Operator
        {
            get => operatorExpression;
            set
            {
                if (String.Equals(operatorExpression, value, StringComparison.Ordinal)) return;
                operatorExpression = value;
                RaisePropertyChanged(() => Operator);
            }
        }

        private string valueExpression;
        public string Value
        {
            get => valueExpression;
            set
            {
                if (String.Equals(valueExpression, value, StringComparison.Ordinal)) return;
                valueExpression = value;
                RaisePropertyChanged(() => Value);
            }
        }

        private string inversion;
        public string Inversion
        {
            get => inversion;
            set
            {
                if (String.Equals(inversion, value, StringComparison.Ordinal)) return;
                inversion = value;
                RaisePropertyChanged(() => Inversion);
            }
        }

        /// <summary>
        /// Set by the view model to itself so that a row can report clicks back without knowing the
        /// view model type.
        /// </summary>
        public IRecyclerItem RecyclerItem;

        /// <summary>
        /// Sends the row's relay Id back through OnClick. It needs RecyclerItem to be set, which
        /// Initialize does for every row it creates.
        /// </summary>
        public void EditRelay()
        {
            RecyclerItem.OnClick(Id);
        }
    }
}
