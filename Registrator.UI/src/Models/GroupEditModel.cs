/*
 * Row model for picking channels in a group: identity and display fields are fixed at
 * construction, and only IsSelected can change, raising a notification for bound views.
 */
using MvvmCross.ViewModels;

namespace Registrator.UI.Models
{
    public class GroupEditModel : MvxNotifyPropertyChanged
    {

        /// <summary>
        /// This constructor leaves IsSelected false.
        /// </summary>
        public GroupEditModel(int number, int channelId, string channelName, int channelNumber, string color)
        {
            Number = number;
            ChannelName = channelName;
            ChannelNumber = channelNumber;
            Color = color;
            ChannelId = channelId;
        }

        public GroupEditModel(int number, int channelId, string channelName, int channelNumber, string color, bool isSelected)
        {
            Number = number;
            ChannelName = channelName;
            ChannelNumber = channelNumber;
            Color = color;
            IsSelected = isSelected;
            ChannelId = channelId;
        }

        public int ChannelId { get; }

        public int Number { get; }

        public string ChannelName { get; }

        public int ChannelNumber { get; }

        public string Color { get; }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Flips the selection; every flip changes the value, so the setter's notification always
        /// fires.
        /// </summary>
        public void SelectedChange()
        {
            IsSelected = !IsSelected;
            RaisePropertyChanged(() => IsSelected);
        }
    }
}
