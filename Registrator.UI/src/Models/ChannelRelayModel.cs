/*
 * Holds the displayed state of up to four relays of one channel and raises a change notification
 * per relay. Update and CreateChannelRelay walk a RelayState array by position, sending entries 0
 * to 3 through ConvertValue into Relay1 to Relay4 and ignoring any further entries. Relays not
 * covered by the array keep their earlier values in Update, or stay Nope in CreateChannelRelay.
 */
using MvvmCross.ViewModels;
using Registrator.Core.Models;

namespace Registrator.UI.Models
{
    /// <summary>
    /// Модель данных реле канала
    /// </summary>
    public class ChannelRelayModel : MvxNotifyPropertyChanged
    {
        private UiRelayState _relay1;
        private UiRelayState _relay2;
        private UiRelayState _relay3;
        private UiRelayState _relay4;

        /// <summary>
        /// Состояние реле <br/>
        /// 0 - отображается пусто<br/>
        /// 1 - ошибка
        /// 2 - отображается OFF
        /// 3 - отображается ON
        /// </summary>
        public UiRelayState Relay1
        {
            get => _relay1;
            set
            {
                if (_relay1 == value) return;
                _relay1 = value;
                RaisePropertyChanged(() => Relay1);
            }
        }
        /// <summary>
        /// Состояние реле <br/>
        /// 0 - отображается пусто<br/>
        /// 1 - ошибка
        /// 2 - отображается OFF
        /// 3 - отображается ON
        /// </summary>
        public UiRelayState Relay2
        {
            get => _relay2;
            set
            {
                if (_relay2 == value) return;
                _relay2 = value;
                RaisePropertyChanged(() => Relay2);
            }
        }
        /// <summary>
        /// Состояние реле <br/>
        /// 0 - отображается пусто<br/>
        /// 1 - ошибка
        /// 2 - отображается OFF
        /// 3 - отображается ON
        /// </summary>
        public UiRelayState Relay3
        {
            get => _relay3;
            set
            {
                if (_relay3 == value) return;
                _relay3 = value;
                RaisePropertyChanged(() => Relay3);
            }
        }
        /// <summary>
        /// Состояние реле <br/>
        /// 0 - отображается пусто<br/>
        /// 1 - ошибка
        /// 2 - отображается OFF
        /// 3 - отображается ON
        /// </summary>
        public UiRelayState Relay4
        {
            get => _relay4;
            set
            {
                if (_relay4 == value) return;
                _relay4 = value;
                RaisePropertyChanged(() => Relay4);
            }
        }

        /// <summary>
        /// Every relay starts as Nope, the state shown as empty.
        /// </summary>
        public ChannelRelayModel()
        {
            Relay1 = UiRelayState.Nope;
            Relay2 = UiRelayState.Nope;
            Relay3 = UiRelayState.Nope;
            Relay4 = UiRelayState.Nope;
        }

        /// <summary>
        /// The array must not be null, since its Length is read. With a two-element array, Relay1
        /// and Relay2 are refreshed while Relay3 and Relay4 keep whatever they held before; a
        /// six-element array updates all four relays and skips entries 4 and 5.
        /// </summary>
        public void Update(RelayState[] relaysState)
        {
            for (int i = 0; i < relaysState.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        Relay1 = ConvertValue(relaysState[0]);
                        break;
                    case 1:
                        Relay2 = ConvertValue(relaysState[1]);
                        break;
                    case 2:
                        Relay3 = ConvertValue(relaysState[2]);
                        break;
                    case 3:
                        Relay4 = ConvertValue(relaysState[3]);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the same mapping as Update to a fresh model, so relays missing from a short
        /// array stay Nope rather than keeping older values.
        /// </summary>
        public static ChannelRelayModel CreateChannelRelay(RelayState[] relaysState)
        {
            var result = new ChannelRelayModel();
            for (int i = 0; i < relaysState.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        result.Relay1 = ConvertValue(relaysState[0]);
                        break;
                    case 1:
                        result.Relay2 = ConvertValue(relaysState[1]);
                        break;
                    case 2:
                        result.Relay3 = ConvertValue(relaysState[2]);
                        break;
                    case 3:
                        result.Relay4 = ConvertValue(relaysState[3]);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Both callers pass array elements, which always have a value, so the Nope branch for a
        /// missing state is not reached from them; any RelayState other than Error, On or Off falls
        /// through to Nope at the end.
        /// </summary>
        private static UiRelayState ConvertValue(RelayState? state)
        {
            if (!state.HasValue) return UiRelayState.Nope;
            if (state.HasValue)
                switch (state.Value)
                {
                    case RelayState.Error:
                        return UiRelayState.Error;
                    case RelayState.On:
                        return UiRelayState.On;
                    case RelayState.Off:
                        return UiRelayState.Off;
                }

            return UiRelayState.Nope;
        }

        /// <summary>
        /// The numeric values follow the 0–3 codes documented on the relay properties: empty,
        /// error, OFF and ON.
        /// </summary>
        public enum UiRelayState
        {
            Nope = 0,
            Error = 1,
            Off = 2,
            On = 3,
        }
    }
}
