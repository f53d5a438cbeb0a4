/*
 * Feeds log entries into a RecyclerView. SetItems swaps the list and rebinds every row.
 * OnBindViewHolder fills each row with a level-colored marker, the full-format timestamp, and the
 * message plus any stack trace. A row tap travels from LogViewHolder's click listener, as the
 * adapter position, into a closure that looks up the entry and passes it to the callback given at
 * construction.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using SytaNia.Utils;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using View = Android.Views.View;

namespace SytaNia.Activities.ErrorLog
{
    class ErrorLogAdapter : RecyclerView.Adapter
    {
        private Action<Log> itemClickedListener;
        private List<Log> logs;

        public ErrorLogAdapter(Action<Log> itemClickedListener)
        {
            this.itemClickedListener = itemClickedListener;
        }

        /// <summary>
        /// Keeps the caller's list by reference; NotifyDataSetChanged rebinds all rows because no
        /// per-item change is reported.
        /// </summary>
        public void SetItems(List<Log> logs)
        {
            this.logs = logs;
            NotifyDataSetChanged();
        }

        public override int ItemCount
        {
            get
            {
                // Until SetItems is called the list is null, and reporting zero keeps the
                // RecyclerView from binding any row.
                if (logs == null)
                    return 0;

                return logs.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Log log = logs[position];
            LogViewHolder logViewHolder = holder as LogViewHolder;
            if (log != null && logViewHolder != null)
            {
                logViewHolder.Type.SetBackgroundResource(GetItemTypeColor(log.LogLevel));
                logViewHolder.ItemTitle.Text = log.TimeStamp.ToString("F");
                logViewHolder.ItemBody.Text = log.Message;
                // Appends the trace after a blank line only when it is non-empty; for example,
                // message "Timeout" with trace "at X" shows "Timeout", an empty line, then "at X".
                if (!string.IsNullOrEmpty(log.Stacktrace))
                    logViewHolder.ItemBody.Text += Environment.NewLine + Environment.NewLine + log.Stacktrace;
            }
        }

        /// <summary>
        /// Returns a color resource id, not a color value. Error and any level not listed share the
        /// same resource.
        /// </summary>
        private int GetItemTypeColor(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Information:
                    return Resource.Color.app_option_color;
                case LogLevel.AdditionalInfo:
                    return Resource.Color.app_time_color;
                case LogLevel.Error:
                default:
                    return Resource.Color.app_time_background;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = ViewUtils.Inflate(LayoutInflater.From(parent.Context), Resource.Layout.error_log_row, parent);
            // The closure reads the logs field at click time, so it indexes the list from the
            // latest SetItems. Null entries and a null callback are ignored.
            return new LogViewHolder(view, (position) =>
            {
                var item = logs[position];
                if (itemClickedListener != null && item != null)
                    itemClickedListener.Invoke(item);
            });
        }

    }

    public class LogViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
    {
        private Action<int> itemClicked;

        public View Type { get; private set; }
        public TextView ItemTitle { get; private set; }
        public TextView ItemBody { get; private set; }

        public LogViewHolder(View itemView, Action<int> itemClicked) : base(itemView)
        {
            Type = itemView.FindViewById<View>(Resource.Id.type_view);
            ItemTitle = itemView.FindViewById<TextView>(Resource.Id.item_title);
            ItemBody = itemView.FindViewById<TextView>(Resource.Id.item_body);
            this.itemClicked = itemClicked;
            itemView.SetOnClickListener(this);
        }

        /// <summary>
        /// AdapterPosition is the holder's current position in the adapter, and the closure uses it
        /// as an index into the logs list.
        /// </summary>
        public void OnClick(View v)
        {
            itemClicked(AdapterPosition);
        }
    }
}
