using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.UI.Interactions;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
	public class DialogNewEventViewModel : MvxViewModel<IDialogClose>
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IAlarmManager _alarmManager;
        
        private IDialogClose _dialogClose;
        public IDialogClose DialogClose
        {
            get => _dialogClose;
            set
            {
                if (Equals(_dialogClose, value))
                    return;
                _dialogClose = value;
                RaisePropertyChanged(() => DialogClose);
            }
        }

        private int _list_start;
        private int _list_end;

        public const int LIST_SIZE = 100;

        public List<DialogAlarmModel> AlarmsList { get; }

        private long _scrollPosition;

        public long ScrollPosition
        {
            get => _scrollPosition;
            set
            {
                if (_scrollPosition == value)
                    return;
                _scrollPosition = value;
                RaisePropertyChanged(() => ScrollPosition);
            }
        }

        private readonly MvxInteraction<NewAlarmInteraction> _interaction = new MvxInteraction<NewAlarmInteraction>();

        public IMvxInteraction<NewAlarmInteraction> Interaction => _interaction;

        public DialogNewEventViewModel(ICustomNavigation navigationService,IAlarmManager alarmManager, IManagmentFacade managmentFacade)
        {
            _navigationService = navigationService;
            _alarmManager = alarmManager;
            AlarmsList = new List<DialogAlarmModel>();
            _managmentFacade = managmentFacade;
        }

        private void LoadData()
        {
            var na = _alarmManager.GetNotReadedAlarms().OrderByDescending(x => x.DateTime).Select(x => new DialogAlarmModel(x)).ToList();
            
            foreach (var alarm in _alarmManager.GetActiveAlarms())
            {
                var model = na.FirstOrDefault(x => x.Compare(alarm));
                if (model != null)
                {
                    var i = na.IndexOf(model);
                    na[i].IsActive = true;
                }


            }

            AlarmsList.AddRange(na);
            _list_start = 0;
            if (AlarmsList.Count > LIST_SIZE * 3)
            {
                _list_end = LIST_SIZE * 3;
                var list = AlarmsList.GetRange(0, 3 * LIST_SIZE);
                _interaction.Raise(new NewAlarmInteraction(list));
            }
            else
            {
                _list_end = AlarmsList.Count;
                var list = AlarmsList.Select(x => x).ToList();
                _interaction.Raise(new NewAlarmInteraction(list));
            }
        }

        public override void Prepare(IDialogClose parameter)
        {
            DialogClose = parameter;
        }

        private bool _isSubscribed;
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (_isSubscribed) 
                return;
            _alarmManager.OnNewAlarm += AlarmManagerOnOnNewAlarm;
            _alarmManager.OnGoneAlarm += AlarmManagerOnOnGoneAlarm;
            _isSubscribed = true;
            LoadData();
        }

        private void AlarmManagerOnOnGoneAlarm(object sender, AlarmModel e)
        {
            InvokeOnMainThread(() =>
            {
                foreach (var alarm in AlarmsList)
                {
                    if (alarm.Compare(e))
                    {
                        alarm.IsActive = false;
                        _interaction.Raise(new NewAlarmInteraction(alarm, NewAlarmInteraction.NewAlarmType.DeActive));
                    }

                }
            });
        }

        private void AlarmManagerOnOnNewAlarm(object sender, AlarmModel e)
        {
            InvokeOnMainThread(() =>
            {
                AlarmsList.Insert(0, new DialogAlarmModel(e, true));
                if (ScrollPosition == 0)
                {
                    _list_end++;
                    _interaction.Raise(new NewAlarmInteraction(AlarmsList.First()));
                }
                else
                {
                    _list_start++;
                    _list_end++;
                    _interaction.Raise(new NewAlarmInteraction( 1, false));
                }

                if (_list_end - _list_start > 3 * LIST_SIZE)
                {
                    var toDeleteCount = _list_end - _list_start - 3 * LIST_SIZE;
                    _list_end = _list_start + 3 * LIST_SIZE;
                    _interaction.Raise(new NewAlarmInteraction(toDeleteCount, true));
                }
            });

        }

        private readonly IManagmentFacade _managmentFacade;
        public async void ReadAll()
        {
            var enableDialog = AlarmsList.Count > LIST_SIZE;
            
            DialogProgressModel model = null;
            if (enableDialog)
            {
                model = new DialogProgressModel(false, "Пожалуйста, подождите...", "", null);
                await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(model);

            }

            var toRead = AlarmsList.Select(x => x.Id).ToArray();
           
            AlarmsList.Clear();
            await Task.Run(() =>
            {
                _alarmManager.ReadAlarms(toRead);
            });
            await InvokeOnMainThreadAsync(async () =>
            {
                if (enableDialog)
                    model?.Close();
                DialogClose.Close(new KeyValuePair<string, bool>("event_read", true));
                await _navigationService.Close(this);
            });

            _managmentFacade.InvokeUpdate();
        }

        public List<DialogAlarmModel> GetNewUp()
        {
            if (_list_start - LIST_SIZE > 0)
            {
                _list_end -= LIST_SIZE;
                _list_start -= LIST_SIZE;
                return AlarmsList.GetRange(_list_start, LIST_SIZE);
            }

            if (_list_start > 0)
            {
                var list = AlarmsList.GetRange(0, _list_start);
                _list_end -= _list_start;
                _list_start = 0;
                return list;
            }

            return new List<DialogAlarmModel>();
        }

        public List<DialogAlarmModel> GetNewDown()
        {
            if (AlarmsList.Count >= _list_end + LIST_SIZE)
            {
                var list = AlarmsList.GetRange(_list_end, LIST_SIZE);
                _list_start += LIST_SIZE;
                _list_end += LIST_SIZE;
                return list;
            }
            else if (AlarmsList.Count > _list_end)
            {
                var listCount = AlarmsList.Count - _list_end;
                var list = AlarmsList.GetRange(_list_end, listCount);
                _list_start += listCount;
                _list_end = AlarmsList.Count;
                return list;
            }

            return new List<DialogAlarmModel>();
        }

        public List<DialogAlarmModel> GetTop()
        {
            if (_list_start == 0)
                return new List<DialogAlarmModel>();
            _list_start = 0;
            if (AlarmsList.Count < LIST_SIZE * 3)
            {
                _list_end = AlarmsList.Count;
                return AlarmsList;
            }

            _list_end = LIST_SIZE * 3;
            return AlarmsList.GetRange(0, _list_end);
        }

        public override void ViewDisappeared()
        {
            _alarmManager.OnNewAlarm -= AlarmManagerOnOnNewAlarm;
            _alarmManager.OnGoneAlarm -= AlarmManagerOnOnGoneAlarm;
            base.ViewDisappeared();
            _isSubscribed = false;
        }
    }
}
