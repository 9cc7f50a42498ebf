/*
 * Multi-select filter dialog for one FilterType. Its list starts with an "all" item at position 0,
 * followed by one item per entry of the model's FilterItems. Items call back through OnClick,
 * which keeps the "all" item and the others consistent with each other. Save returns a dictionary
 * from each entry's title to its selection state, paired with the filter type, to the caller's
 * IDialogClose, then closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
    public class DialogFilterViewModel : MvxViewModel<DialogFilterModel>, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;
        private string _header;
        private IDialogClose _dialogClose;
        private FilterType _filterType;
        private MvxObservableCollection<DialogFilterItemModel> _dialogFilterItems;
        private MvxRelayCommand _cancelCommand;
        private MvxRelayCommand _saveCommand;

        public string Header
        {
            get => _header;
            set
            {
                if (String.Equals(_header, value, StringComparison.Ordinal)) return;
                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }


        public MvxObservableCollection<DialogFilterItemModel> DialogFilterItems
        {
            get => _dialogFilterItems;
            set
            {
                if (Equals(_dialogFilterItems, value)) return;
                _dialogFilterItems = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => DialogFilterItems);
            }
        }

        public DialogFilterViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
            DialogFilterItems = new MvxObservableCollection<DialogFilterItemModel>();
        }

        public override void Prepare(DialogFilterModel parameter)
        {
            _filterType = parameter.Type;
            // The header text comes from LocalizeWorker for the filter type.
            Header = LocalizeWorker.GetLocale(parameter.Type);

            _dialogClose = parameter.DialogClose;
            var counter = 0;
            // The "all" item starts selected only when every entry is true; an empty FilterItems
            // counts as all true, so it starts selected.
            var allSelect = parameter.FilterItems.All(it => it.Value);
            // Positions come from counter: the "all" item is 0 and the entries follow as 1 to n in
            // enumeration order. It is the only item created with IsAll true.
            DialogFilterItems.Add(new DialogFilterItemModel(counter, "Все", allSelect, this, true, parameter.IsSystem));
            foreach (var current in parameter.FilterItems)
            {
                counter++;
                DialogFilterItems.Add(new DialogFilterItemModel(counter, current.Key, current.Value, this, false,
                    parameter.IsSystem));
            }
        }

        public override async System.Threading.Tasks.Task Initialize()
        {
        }

        /// <summary>
        /// Only KeyValuePair&lt;bool, bool&gt; arguments are handled. When Key is true, every item,
        /// the "all" item included, is set to Value. Otherwise the "all" item is recomputed from
        /// the others.
        /// </summary>
        public void OnClick(object arg)
        {
            if (arg is KeyValuePair<bool, bool> pair)
            {
                if (pair.Key)
                {
                    if (pair.Value)
                    {
                        foreach (var item in DialogFilterItems)
                            item.SetSelected(true);
                    }
                    else
                    {
                        foreach (var item in DialogFilterItems)
                            item.SetSelected(false);
                    }
                }
                else
                {
                    // The "all" item counts as true here, so the check reflects only the other
                    // items; for example, with three entries of which two are selected, the "all"
                    // item is cleared.
                    var checkResult = DialogFilterItems.Select(x => x.IsSelected || x.IsAll).Select(x => x);
                    if (checkResult.All(x => x))
                        DialogFilterItems.First(x => x.IsAll).SetSelected(true);
                    else
                        DialogFilterItems.First(x => x.IsAll).SetSelected(false);
                }
            }
        }

        public IMvxCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() => { _navigationService.Close(this); },
                TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Created once and cached. Every item except the "all" item goes into the result keyed by
        /// its Title, and Dictionary.Add throws if two titles are equal.
        /// </summary>
        public IMvxCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
                {
                    var result = new Dictionary<object, bool>();
                    foreach (var item in DialogFilterItems)
                    {
                        if (!item.IsAll)
                            result.Add(item.Title, item.IsSelected);
                    }

                    // The filter type travels with the selections so the caller can tell which
                    // filter was edited; the result is delivered before this dialog closes.
                    _dialogClose.Close(new KeyValuePair<FilterType, Dictionary<object, bool>>(_filterType, result));
                    _navigationService.Close(this);
                },
                TimeSpan.FromSeconds(1)
            ));
    }
}
