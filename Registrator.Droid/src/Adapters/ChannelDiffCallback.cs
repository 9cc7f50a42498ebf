/*
 * Compares two snapshots of channel models for the RecyclerView DiffUtil. Two items count as the
 * same row when their Id values match, and their contents match only when every value that
 * ChannelItemAdapter shows for a channel is equal. DiffUtil reads both list sizes first and then
 * calls the two comparison methods with positions inside those sizes, so neither list may change
 * while a diff runs.
 */
using Android.Support.V7.Util;
using Registrator.UI.Models;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.Droid.Adapters
{
    class ChannelDiffCallback : DiffUtil.Callback
    {
        /// <summary>
        /// Snapshot the RecyclerView currently shows; positions from DiffUtil in oldItemPosition
        /// index into it.
        /// </summary>
        List<ChannelModel> _oldList;
        List<ChannelModel> _newList;

        public ChannelDiffCallback(List<ChannelModel> oldList, List<ChannelModel> newList)
        {
            _oldList = oldList;
            _newList = newList;
        }

        public override int NewListSize => _newList.Count;

        public override int OldListSize => _oldList.Count;

        public override bool AreItemsTheSame(int oldItemPosition, int newItemPosition)
        {
            // ElementAtOrDefault yields null for an out-of-range position and ?. turns that into a
            // null Id, so two missing items compare equal while one missing and one present item
            // compare unequal.
            return _oldList.ElementAtOrDefault(oldItemPosition)?.Id == _newList.ElementAtOrDefault(newItemPosition)?.Id;
        }

        public override bool AreContentsTheSame(int oldItemPosition, int newItemPosition)
        {
            var oldItem = _oldList.ElementAtOrDefault(oldItemPosition);
            var newItem = _newList.ElementAtOrDefault(newItemPosition);
            // A missing item on either side is reported as changed, so the row gets bound again.
            if (oldItem == null || newItem == null)
                return false;
            if (newItem.IsUse != oldItem.IsUse)
                return false;
            if (newItem.Number != oldItem.Number)
                return false;
            if (newItem.ChannelState != oldItem.ChannelState)
                return false;
            if (newItem.WriteToDb != oldItem.WriteToDb)
                return false;
            if (newItem.Name != oldItem.Name)
                return false;
            if (newItem.Value != oldItem.Value)
                return false;
            if (newItem.Color != oldItem.Color)
                return false;
            if (newItem.MeasureType != oldItem.MeasureType)
                return false;
            if (newItem.UpperLimitState != oldItem.UpperLimitState)
                return false;
            if (newItem.LowerLimitState != oldItem.LowerLimitState)
                return false;
            // Relays is read without a null check, so both items need a Relays object here.
            if (newItem.Relays.Relay1 != oldItem.Relays.Relay1)
                return false;
            if (newItem.Relays.Relay2 != oldItem.Relays.Relay2)
                return false;
            if (newItem.Relays.Relay3 != oldItem.Relays.Relay3)
                return false;
            if (newItem.Relays.Relay4 != oldItem.Relays.Relay4)
                return false;
            return true;
        }
    }
}
