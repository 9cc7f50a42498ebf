/*
 * Holds one row of the channel settings list. Each text property raises a change notification only
 * when the new value differs by ordinal comparison, so setting the same string again stays silent.
 * The row also carries the channel's Id and a RecyclerItem callback target. EditModule passes that
 * Id back to the owner, so the list view model decides what editing a row means.
 */
using MvvmCross.ViewModels;

namespace Registrator.UI.ViewModels
{
    public class ChannelsSettingModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Plain field with no notification. The owner sets it once when it builds the row, and
        /// EditModule sends it back unchanged.
        /// </summary>
        public int Id;

        private string number;
        public string Number
        {
            get { return number; }
            set
            {
                // Ordinal equality treats two nulls as equal, so resetting a null value raises
                // nothing.
                if (string.Equals(number, value, System.StringComparison.Ordinal)) return;
                number = value;
                RaisePropertyChanged(() => Number);
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, System.StringComparison.Ordinal)) return;
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        private string channelNumber;
        public string ChannelNumber
        {
            get { return channelNumber; }
            set
            {
                if (string.Equals(channelNumber, value, System.StringComparison.Ordinal)) return;
                channelNumber = value;
                RaisePropertyChanged(() => ChannelNumber);
            }
        }
        private string color;
        public string Color
        {
            get { return color; }
            set
            {
                if (string.Equals(color, value, System.StringComparison.Ordinal)) return;
                color = value;
                RaisePropertyChanged(() => Color);
            }
        }
        private string module;
        public string Module
        {
            get { return module; }
            set
            {
                if (string.Equals(module, value, System.StringComparison.Ordinal)) return;
                module = value;
                RaisePropertyChanged(() => Module);
            }
        }

        private string register;
        public string Register
        {
            get { return register; }
            set
            {
                if (string.Equals(register, value, System.StringComparison.Ordinal)) return;
                register = value;
                RaisePropertyChanged(() => Register);
            }
        }

        /// <summary>
        /// Must be assigned before EditModule runs, because EditModule calls through it with no
        /// null check.
        /// </summary>
        public IRecyclerItem RecyclerItem;

        /// <summary>
        /// Bound as the row's edit action. It forwards only the Id; the owner looks up the full
        /// channel itself.
        /// </summary>
        public void EditModule()
        {
            RecyclerItem.OnClick(Id);
        }
    }
}
