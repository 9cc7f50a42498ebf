/*
 * Supplies channel rows to a RecyclerView from its own list of ChannelModel. The constructor puts
 * the caller's instances into a new list, while SetData replaces the contents with new
 * ChannelModel(x) instances, so the adapter and the caller stop sharing objects after the first
 * SetData. SetData sends no change notification, so the RecyclerView learns of new data only when
 * the caller notifies it after the call. OnCreateViewHolder wires each row's two click targets to
 * commands on the model at the holder's current position. OnBindViewHolder fills the row and shows
 * either the channel details or the add-channel image, depending on IsUse.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Registrator.Droid.Customs;
using Registrator.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.Droid.Adapters
{
    public class ChannelItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Backing list; binding, ItemCount and both click handlers index into it by adapter
        /// position.
        /// </summary>
        List<ChannelModel> _channels;

        public ChannelItemAdapter(List<ChannelModel> channels)
        {
            _channels = new List<ChannelModel>();
            // Select(x => x) keeps the same instances, so at first the adapter shares ChannelModel
            // objects with the caller and only the list itself is new.
            _channels.AddRange(channels.Select(x => x));
        }

        public void SetData(List<ChannelModel> newListChannel)
        {
            _channels.Clear();
            // Each element goes through new ChannelModel(x), so the adapter ends up holding
            // instances that are distinct from those in the caller's list.
            _channels.AddRange(newListChannel.Select(x => new ChannelModel(x)));
        }

        public List<ChannelModel> GetData()
        {
            // Returns the live backing list, not a copy; any change made through it changes what
            // later binds show.
            return _channels;
        }

        /// <summary>
        /// Looks up every child view of one row once, when the holder is created, so
        /// OnBindViewHolder does no FindViewById calls.
        /// </summary>
        internal class ViewHolder : RecyclerView.ViewHolder
        {
            public ChannelConstraintLayout ChannelLayout;
            public TextView Name;
            public TextView Number;
            public TextView Value;
            public TextView Uint;
            public TextView Registration;
            public ValueChangePicture UpperLimit;
            public ValueChangePicture LowerLimit;
            public LinearLayout RelayLayout;
            public RelayPicture Relay1;
            public RelayPicture Relay2;
            public RelayPicture Relay3;
            public RelayPicture Relay4;
            public ImageView AddChannel;

            /// <summary>
            /// Constructor used by Xamarin when it wraps an existing Java object; it fills none of
            /// the fields.
            /// </summary>
            public ViewHolder(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

            public ViewHolder(View itemView) : base(itemView)
            {
                ChannelLayout = itemView.FindViewById<ChannelConstraintLayout>(Resource.Id.channel_layout);
                Name = itemView.FindViewById<TextView>(Resource.Id.name);
                Number = itemView.FindViewById<TextView>(Resource.Id.number);
                Value = itemView.FindViewById<TextView>(Resource.Id.value);
                Uint = itemView.FindViewById<TextView>(Resource.Id.@uint);
                Registration = itemView.FindViewById<TextView>(Resource.Id.registration);
                UpperLimit = itemView.FindViewById<ValueChangePicture>(Resource.Id.upper_limit);
                LowerLimit = itemView.FindViewById<ValueChangePicture>(Resource.Id.lower_limit);
                RelayLayout = itemView.FindViewById<LinearLayout>(Resource.Id.relays_layout);
                Relay1 = itemView.FindViewById<RelayPicture>(Resource.Id.relayPicture1);
                Relay2 = itemView.FindViewById<RelayPicture>(Resource.Id.relayPicture2);
                Relay3 = itemView.FindViewById<RelayPicture>(Resource.Id.relayPicture3);
                Relay4 = itemView.FindViewById<RelayPicture>(Resource.Id.relayPicture4);
                AddChannel = itemView.FindViewById<ImageView>(Resource.Id.add_channel);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left untouched.
            if (holder is ViewHolder vh)
            {
                // An out-of-range position gives null, and the row keeps whatever a previous bind
                // put into it.
                var channel = _channels.ElementAtOrDefault(position);
                if (channel != null)
                {
                    vh.Number.Text = channel.Number.ToString();
                    // The two visibilities are always opposite: IsUse true hides the channel
                    // layout and shows the add-channel image. Invisible, unlike Gone, keeps both
                    // views' space in the row.
                    vh.ChannelLayout.Visibility = channel.IsUse ? ViewStates.Invisible : ViewStates.Visible;
                    vh.AddChannel.Visibility = channel.IsUse ? ViewStates.Visible : ViewStates.Invisible;
                    // The cast relies on ChannelState's numeric values matching
                    // ChannelConstraintLayout.ChannelStateEnum; the same holds for the limit casts
                    // below.
                    vh.ChannelLayout.ChannelStateState = (ChannelConstraintLayout.ChannelStateEnum)channel.ChannelState;
                    vh.Registration.Visibility = channel.WriteToDb ? ViewStates.Visible : ViewStates.Invisible;
                    // Detail views are filled only for a visible channel layout; when IsUse is
                    // true they keep the text a recycled holder last had.
                    if (!channel.IsUse)
                    {
                        vh.Name.Text = channel.Name;
                        vh.Value.Text = channel.Value;
                        // Color.ParseColor throws for a string it cannot parse, so Color must be a
                        // valid Android color string such as "#FF0000".
                        vh.Value.SetTextColor(Color.ParseColor(channel.Color));
                        vh.Uint.Text = channel.MeasureType;
                        vh.UpperLimit.State = (ValueChangePicture.StateEnum)channel.UpperLimitState;
                        vh.LowerLimit.State = (ValueChangePicture.StateEnum)channel.LowerLimitState;
                        vh.Relay1.State = channel.Relays.Relay1;
                        vh.Relay2.State = channel.Relays.Relay2;
                        vh.Relay3.State = channel.Relays.Relay3;
                        vh.Relay4.State = channel.Relays.Relay4;
                    }
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ItemListChannelsViews, parent, false);
            var vh = new ViewHolder(itemView);
            // Handlers are attached once per holder, not per bind, and read AdapterPosition at
            // click time so they act on the channel the holder shows now. Position -1 (no
            // position) occurs while the holder is being removed or before a pending change is
            // laid out, and in that case the click is ignored.
            vh.AddChannel.Click += (object sender, EventArgs e) =>
            {
                if (vh.AdapterPosition != -1)
                {
                    _channels[vh.AdapterPosition].NewChannelCommand();
                }
            };
            vh.ChannelLayout.Click += (object sender, EventArgs e) =>
            {
                if (vh.AdapterPosition != -1)
                {
                    _channels[vh.AdapterPosition].OpenChannelCommand();
                }
            };
            return vh;
        }

        /// <summary>
        /// Gives 0 when the list is null.
        /// </summary>
        public override int ItemCount => _channels?.Count ?? 0;

        void ChannelCommunicationErrors(bool communicationError, View view)
        {
            view.Visibility = communicationError ? ViewStates.Invisible : ViewStates.Visible;
        }
    }
}
