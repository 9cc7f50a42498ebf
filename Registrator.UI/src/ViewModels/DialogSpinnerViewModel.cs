/*
 * Single-choice list dialog. Prepare copies the header, item list and IDialogClose out of a
 * DialogSpinnerModel. Initialize, which depends on Prepare having filled Items, links every item
 * back to this view model and selects the first item flagged IsSelected. A click arrives through
 * OnClick and runs CloseCommand, which hands the clicked argument to the caller's IDialogClose and
 * then closes the dialog.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Registrator.UI.ViewModels
{
    public class DialogSpinnerViewModel : MvxViewModel<DialogSpinnerModel>, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;

        private string _headerDialog;
        public string HeaderDialog
        {
            get => _headerDialog;
            set
            {
                // Static Equals also handles null, and an unchanged header raises no notification.
                if (Equals(_headerDialog, value))
                    return;

                _headerDialog = value;
                RaisePropertyChanged(() => HeaderDialog);
            }
        }

        /// <summary>
        /// Items is a plain field, so replacing it raises no property change.
        /// </summary>
        public List<DialogSpinnerItemModel> Items;

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value)
                    return;

                _selectedIndex = value;
                RaisePropertyChanged(() => SelectedIndex);
            }
        }

        private IDialogClose _dialogClose;

        public DialogSpinnerViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(DialogSpinnerModel parameter)
        {
            HeaderDialog = parameter.HeaderDialog;
            Items = parameter.Items;
            _dialogClose = parameter.DialogClose;
        }

        public override async Task Initialize()
        {
            // Items must be non-null here, and it is non-null only if Prepare received a model
            // with a list.
            foreach (var item in Items)
            {
                item.RecyclerItem = this;
            }
            // FindIndex returns the first match, or -1 when no item is flagged, so SelectedIndex
            // may be -1. For example, flags false, true, true give 1.
            SelectedIndex = Items.FindIndex(x => x.IsSelected == true);
        }

        private MvxRelayCommand _closeCommand;
        public IMvxCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new MvxRelayCommand((object arg) =>
                {
                    // The result is passed to the caller before the dialog is closed.
                    _dialogClose.Close(arg);
                    _ = _navigationService.Close(this);
                }, TimeSpan.FromSeconds(1)));
            }
        }

        public void OnClick(object arg)
        {
            CloseCommand.Execute(arg);
        }
    }
}
