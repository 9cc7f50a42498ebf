/*
 * RecyclerView adapter that lists DialogAlarmModel events as rows with a timestamp and a message.
 * It inflates layout_event_item for each holder and colours the message red for active alarms.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using OxyPlot.Xamarin.Android;
using Registrator.Droid.Customs;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using System;
using System.Collections.Generic;

namespace Registrator.Droid.Adapters
{
    public class NewEventListAdapter : RecyclerView.Adapter
    {
        public List<DialogAlarmModel> Items { get; set; }

        public NewEventListAdapter()
        {
            Items = new List<DialogAlarmModel>();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ViewHolder myHolder)
            {
                // Shown as two-digit day, month and year, then 24-hour time with seconds.
                myHolder.Date.Text = Items[position].DateTime.ToString("dd.MM.yy HH:mm:ss");
                myHolder.Text.Text = Items[position].Message;

                // Both branches set a colour because holders are reused, and a recycled row would
                // otherwise keep the red from an earlier active item.
                if (Items[position].IsActive)
                    myHolder.Text.SetTextColor(Color.Red);
                else
                    myHolder.Text.SetTextColor(Color.ParseColor("#3B5B59"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView adds the row to the parent itself.
            View root = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_event_item, parent, false);

            return new ViewHolder(root);
        }

        /// <summary>
        /// A null Items list is treated as empty instead of throwing.
        /// </summary>
        public override int ItemCount => Items?.Count ?? 0;

        public class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Date { get; private set; }

            public TextView Text { get; private set; }

            /// <summary>
            /// Used by the Xamarin runtime to wrap an existing Java object; Date and Text stay null
            /// on this path.
            /// </summary>
            public ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {

            }

            public ViewHolder(View itemView) : base(itemView)
            {
                Date = itemView.FindViewById<TextView>(Resource.Id.text_date);
                Text = itemView.FindViewById<TextView>(Resource.Id.text_text);
            }
        }
    }
}
