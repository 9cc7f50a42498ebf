/*
 * Runs the color picker dialog. Prepare receives the current color and the IDialogClose to answer,
 * Initialize fills ColorItems, and a tap on an item comes back through OnClick. The current color
 * is listed first and marked selected, followed by the colors the manager reports as free. OnClick
 * hands the chosen string to the caller's Close and then closes this dialog.
 */
using Registrator.Core;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
    public class ColorPickerDialogViewModel : MvxViewModel<ColorDialogModel>, IRecyclerItem
    {
        private readonly IManagmentFacade _managment;
        private readonly ICustomNavigation _navigationService;
        private string _selectColor;
        private IDialogClose _back;
        private MvxObservableCollection<ColorPickerDialogModel> _colorItems;
        public MvxObservableCollection<ColorPickerDialogModel> ColorItems
        {
            get { return _colorItems; }
            set
            {
                if (Equals(_colorItems, value))
                    return;

                _colorItems = value;
                RaisePropertyChanged(() => ColorItems);
            }
        }

        public ColorPickerDialogViewModel(IManagmentFacade managment, ICustomNavigation navigationService)
        {
            _managment = managment;
            _navigationService = navigationService;

            ColorItems = new MvxObservableCollection<ColorPickerDialogModel>();
        }

        public override void Prepare(ColorDialogModel parameter)
        {
            _selectColor = parameter.Value;
            _back = parameter.DialogClose;
        }

        public override async Task Initialize() { Load(); }

        public void Load()
        {
            ColorItems.Clear();

            var list = new System.Collections.Generic.List<ColorPickerDialogModel>();

            // With no current color, nothing is preselected.
            if (!string.IsNullOrEmpty(_selectColor))
                list.Add(new ColorPickerDialogModel(_selectColor, true, this));

            // Only entries whose Value is true are offered, and the current color is skipped so it
            // does not appear twice. Example: current A, with A and B true and C false, lists A
            // selected, then B.
            foreach (var color in _managment.GetEmptyColorsForChannels())
                if (color.Value && color.Key != _selectColor)
                    list.Add(new ColorPickerDialogModel(color.Key, this));

            ColorItems.AddRange(list);
        }


        public void OnClick(object arg)
        {
            // Items pass their Value string, so arg is expected to be a string.
            var colorVal = (string)arg;
            _back.Close(colorVal);

            _navigationService.Close(this);
        }
    }
}
