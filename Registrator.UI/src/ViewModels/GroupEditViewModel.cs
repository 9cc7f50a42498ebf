/*
 * Runs the page for creating or editing a group of channels. Prepare stores the group id, where
 * zero means a new group. Initialize then lists every channel from the management facade and, for
 * an existing group, ticks the channels it already holds and fills in its name. SaveCommand checks
 * the name, collects the numbers of the ticked channels and calls Add or Edit on the group
 * manager. DeleteCommand opens a yes/no dialog, and its answer comes back through Close, which
 * does the delete. Each change that succeeds tells the facade through ChangeGroupChannel and then
 * returns to the main page.
 */
namespace Registrator.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MvvmCross.ViewModels;
    using Registrator.Core;
    using Registrator.Core.Models;
    using Registrator.Core.Models.Managment;
    using Registrator.UI.Commands;
    using Registrator.UI.Models;
    using Registrator.UI.Models.Dialog;
    using Registrator.UI.Validation.Rules;

    /// <summary>
    /// Вью-модель страницы редактирования группы.
    /// </summary>
    public class GroupEditViewModel : MvxViewModel<int>, IToolbar, IDialogClose, IButtonCommands
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IManagmentFacade _managment;
        private readonly Core.IGroupManager _groupManager;
        /// <summary>
        /// Id of the group being edited, set by Prepare. Zero switches Initialize, SaveCommand and
        /// DeleteCommand to their new-group paths.
        /// </summary>
        private int _groupID;
        private ValidationObject<string> nameGroup;
        private MvxRelayCommand _backCommand;
        private MvxRelayCommand _saveCommand;
        private MvxRelayCommand _deleteCommand;
        private MvxRelayCommand _cancelCommand;
        private bool isEditPage;

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="groupManager">Ядровый класс управления группами.</param>
        /// <param name="customNavigation">Сервис навигации.</param>
        /// <param name="managment">Фасад управления каналами.</param>
        public GroupEditViewModel(
            Core.IGroupManager groupManager,
            ICustomNavigation customNavigation,
            IManagmentFacade managment)
        {
            _navigationService = customNavigation;
            _groupManager = groupManager;
            _managment = managment;
            Channels = new MvxObservableCollection<GroupEditModel>();
            NameGroup = new ValidationObject<string>(true);
            // NameGroup.Validate in SaveCommand checks this rule before any save is tried.
            NameGroup.Validations.Add(new NameLengthRule());
        }

        /// <summary>
        /// Возвращает список каналов.
        /// </summary>
        public MvxObservableCollection<GroupEditModel> Channels;

        /// <summary>
        /// Возвращает или задает название группы.
        /// </summary>
        public ValidationObject<string> NameGroup
        {
            get
            {
                return this.nameGroup;
            }

            set
            {
                if (Equals(nameGroup, value))
                {
                    return;
                }

                nameGroup = value;
                // The SaveCommand notification is raised together with NameGroup, so that bindings
                // read the command again when the whole validation object is replaced.
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => NameGroup);
            }
        }

        /// <summary>
        /// MvvmCross calls this before Initialize, so _groupID is already set when the channels and
        /// the group are loaded.
        /// </summary>
        public override void Prepare(int parameter)
        {
            _groupID = parameter;
            IsEditPage = _groupID != 0;
        }

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        /// <returns>Ничего.</returns>
        public override async System.Threading.Tasks.Task Initialize()
        {
            // Загружаем список каналов
            var channels = _managment.GetChannels();
            // If loading the channels fails, the list stays empty and the group's name and
            // selection are not loaded either.
            if (channels.IsError == true)
            {
                return;
            }

            // Channels are sorted by their device number and then given a running position
            // starting at 1. For example, numbers 5, 2 and 9 become 2, 5 and 9 at positions 1, 2
            // and 3.
            var numberChannel = 0;
            foreach (var item in channels.Data.OrderBy(x => x.Number))
            {
                numberChannel++;
                Channels.Add(new GroupEditModel
                (
                    numberChannel,
                    item.Id,
                    item.Name,
                    item.Number,
                    item.Color
                ));
            }

            // Загружаем данные по группе
            if (_groupID != 0)
            {
                // The group is found by scanning every group the manager returns. Its
                // ChannelNumbers hold channel numbers, not ids, so the match below compares them
                // with ChannelNumber.
                var coreGroup = _groupManager.GetAll().FirstOrDefault(x => x.Id == _groupID);
                foreach (var item in Channels)
                {
                    if (coreGroup.ChannelNumbers.Any(x => x == item.ChannelNumber))
                    {
                        item.IsSelected = true;
                    }
                }

                // Setting Value on the existing object, rather than replacing NameGroup, keeps the
                // validation rule added in the constructor.
                NameGroup.Value = coreGroup.Name;
            }
        }

        /// <summary>
        /// Действие на кнопку назад.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand BackCommand
        {
            get
            {
                // Built on first read and kept in the field, so every binding gets the same
                // command instance.
                return _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
                {
                    _navigationService.NavigateToMain();
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку сохранить.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
                {
                    // An invalid name stops the save before any channel is looked at.
                    if (NameGroup.Validate() == false)
                    {
                        ShowErrorMsg("Поле не заполнено");
                        return;
                    }

                    // Новая группа
                    if (_groupID == 0)
                    {
                        // Only the numbers of the ticked channels are sent to the manager. For
                        // example, ticking channels 2 and 9 sends [2, 9].
                        var checkedChannel = Channels
                            .Where(x => x.IsSelected == true)
                            .Select(x => x.ChannelNumber)
                            .ToList();
                        // A group needs at least one channel. With none ticked, only the message
                        // is shown and the page stays open.
                        if (checkedChannel.Count != 0)
                        {
                            var res = _groupManager.Add(NameGroup.Value, checkedChannel);
                            if (res.IsError == false)
                            {
                                // The facade is told about the change only after the manager
                                // accepts it, and only then does the page leave for the main
                                // screen.
                                _managment.ChangeGroupChannel();
                                _navigationService.NavigateToMain();
                            }
                            else
                            {
                                // The manager's error code is turned into display text by
                                // LocalizeWorker, and the user stays on the page to correct the
                                // input.
                                ShowErrorMsg(LocalizeWorker.GetLocale(res.ErrorCode));
                                return;
                            }
                        }
                        else
                        {
                            ShowErrorMsg("Список выбранных каналов пуст");
                        }
                    }
                    else
                    {
                        var checkedChannel = Channels
                            .Where(x => x.IsSelected == true)
                            .Select(x => x.ChannelNumber)
                            .ToList();
                        if (checkedChannel.Count != 0)
                        {
                            // Edit takes the stored id together with the new name and the full
                            // list of ticked channels, not only the channels that changed.
                            var res = _groupManager.Edit(_groupID, NameGroup.Value, checkedChannel);
                            if (res.IsError == false)
                            {
                                _managment.ChangeGroupChannel();
                                _navigationService.NavigateToMain();
                            }
                            else
                            {
                                ShowErrorMsg(LocalizeWorker.GetLocale(res.ErrorCode));
                                return;
                            }
                        }
                        else
                        {
                            ShowErrorMsg("Список выбранных каналов пуст");
                        }
                    }
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку удалить.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
                {
                    // On a new, unsaved group there is nothing to delete, so the button just
                    // leaves the page.
                    if (_groupID != 0)
                    {
                        // The key delete_group and this view model as the owner let the dialog
                        // report its answer back through Close.
                        _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("delete_group", "Удалить группу?", this));
                    }
                    else
                    {
                        _navigationService.NavigateToMain();
                    }
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку отмена.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
                {
                    _navigationService.NavigateToMain();
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Возвращает или задает значение, отображать панель редактирования или нет.
        /// </summary>
        public bool IsEditPage
        {
            get
            {
                return isEditPage;
            }

            set
            {
                if (isEditPage == value)
                {
                    return;
                }

                isEditPage = value;
                RaisePropertyChanged(() => IsEditPage);
            }
        }

        /// <summary>
        /// Возвращает значение, отображать ли программные кнопки ПУ.
        /// </summary>
        public bool HavePermission
        {
            get
            {
                // Always true here, so the control buttons are shown to every user on this page.
                return true;
            }
        }

        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        /// <param name="msg">Сообщение.</param>
        private void ShowErrorMsg(string msg)
        {
            // Every error on this page is shown by navigating to a separate message dialog.
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(msg));
        }

        /// <summary>
        /// Событие на закрывающие диалогового окна.
        /// </summary>
        /// <param name="result">Результат диалога.</param>
        public void Close(object result)
        {
            // Only a KeyValuePair whose key is delete_group and whose value is true leads to a
            // delete. Any other result is ignored.
            if (result is KeyValuePair<string, bool>)
            {
                var callBack = (KeyValuePair<string, bool>)result;
                if (callBack.Key == "delete_group")
                {
                    if (callBack.Value == true)
                    {
                        // Deletes the group whose id came from Prepare, and follows the same
                        // notify-then-leave order as a save.
                        var res = _groupManager.Delete(_groupID);
                        if (res.IsError == false)
                        {
                            _managment.ChangeGroupChannel();
                            _navigationService.NavigateToMain();
                        }
                        else
                        {
                            // Unlike the save paths, a failed delete shows the result's Message
                            // text directly instead of localizing ErrorCode.
                            ShowErrorMsg(res.Message);
                            return;
                        }
                    }
                }
            }
        }
    }
}
