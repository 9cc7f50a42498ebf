using MvvmCross.ViewModels;

namespace Registrator.UI.Models
{
    public class ChannelRelayItem : MvxNotifyPropertyChanged
    {
        private int _number;
        private string _type;
        /// <summary>
        /// Тип вывода:<br/>
        /// Max - аварии по максимуму <br/>
        /// Min - аварии по минимуму <br/>
        /// Off - неинвертированный вывод <br/>
        /// </summary>
        private string _output;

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
        public string Type
        {
            get => _type;
            set
            {
                if (string.Equals(_type, value)) return;
                _type = value;
                RaisePropertyChanged(() => Type);
            }
        }
        /// <summary>
        /// Тип вывода:<br/>
        /// Max - аварии по максимуму <br/>
        /// Min - аварии по минимуму <br/>
        /// Off - неинвертированный вывод <br/>
        /// </summary>
        public string Output
        {
            get => _output;
            set
            {
                if (string.Equals(_output, value)) return;
                _output = value;
                RaisePropertyChanged(() => Output);
            }
        }

        public ChannelRelayItem(int number)
        {
            // Type and Output start as empty strings rather than null, so bound text never
            // receives null.
            Number = number;
            Type = "";
            Output = "";
        }
    }
}
