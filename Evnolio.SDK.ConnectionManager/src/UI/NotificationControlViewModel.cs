/*
 * Drives the notification line for one connection: a last-sent/received label showing the elapsed
 * time, a transfer progress label, and a has-changes notice. UpdateStatus measures the time since
 * the connection's last update and picks a timer interval from the size of that gap. The timer's
 * Elapsed handler calls UpdateStatus again, so the label keeps refreshing itself until the gap
 * reaches a day. StartProgress and EndProgress add and remove a handler on SDKManager.Progress,
 * and each reported value passes through the Progress setter. System.Timers.Timer raises Elapsed
 * on a thread-pool thread, so refreshes started by the timer raise PropertyChanged from that
 * thread.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Timers;
using System.Linq;
using Evnolio.SDK.ConnectionManager.Properties;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public class NotificationControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor and reused. UpdateStatus stops it before changing Interval
        /// and starts it again only while the gap is under a day.
        /// </summary>
        private Timer notificationTimer;

        private string lastSentReceiveLabelContent = string.Empty;
        private string uploadProgressLabelContent = string.Empty;

        /// <summary>
        /// Starts with an empty handler that can never be removed, so the event is never null and
        /// its invocation list is never empty.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged.GetInvocationList().Any())
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public NotificationControlViewModel()
        {
            InitNotificationTimer();
        }

        private EvnolioConnection activeConnection;
        public void SetConnection(EvnolioConnection connection)
        {
            activeConnection = connection;
            UpdateStatus();
        }

        private int progress;
        /// <summary>
        /// Without a connection the value is dropped. In Constantly mode it is forced to 0 and no
        /// change is raised. Otherwise the label uses the receive format for FromEvnolio and the
        /// upload format for other directions, filled with the raw value; for example, 42 puts 42
        /// into that text.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set
            {
                if (activeConnection == null)
                    return;

                if (activeConnection.Mode == ConnectionMode.Constantly)
                {
                    progress = 0;
                    return;
                }
                UploadProgressLabelContent = activeConnection.Direction == ConnectionDirection.FromEvnolio
                        ? string.Format(Resources.ReceiveDataLbl, value)
                        : string.Format(Resources.UploadDataLbl, value);
                progress = value;
                // This runs after the field is stored because IsNotifyVisible reads the field. A
                // value of 50 hides the notice, while 0 or 100 shows it.
                LastSentReceiveNotifyVisible = IsNotifyVisible;

                OnPropertyChanged("HasChangesNotifyVisible");
                OnPropertyChanged("Progress");
            }
        }

        private bool lastSentReceiveNotifyVisible;
        public bool LastSentReceiveNotifyVisible
        {
            get { return lastSentReceiveNotifyVisible; }
            set
            {
                if (lastSentReceiveNotifyVisible == value)
                    return;

                lastSentReceiveNotifyVisible = value;
                OnPropertyChanged("LastSentReceiveNotifyVisible");
            }
        }

        /// <summary>
        /// True only when a connection is present, no transfer is in progress (the value is 0 or
        /// below, or 100 or above), and HasUpdates is true; a null HasUpdates counts as false.
        /// </summary>
        public bool HasChangesNotifyVisible
        {
            get
            {
                return (activeConnection != null) && (Progress <= 0 || Progress >= 100) &&
                       (activeConnection.HasUpdates == null ? false : activeConnection.HasUpdates.Value);
            }
        }

        /// <summary>
        /// The setter raises nothing; UpdateStatus raises the change itself after it sets this
        /// label.
        /// </summary>
        public string LastSentReceiveLabelContent
        {
            get
            {
                return lastSentReceiveLabelContent;
            }
            set
            {
                lastSentReceiveLabelContent = value;
            }
        }

        public string UploadProgressLabelContent
        {
            get
            {
                return uploadProgressLabelContent;
            }
            set
            {
                uploadProgressLabelContent = value;
                OnPropertyChanged("UploadProgressLabelContent");
            }
        }

        public string HasChangesLabelContent
        {
            get
            {
                if (activeConnection == null)
                    return string.Empty;

                // The receiving direction shows the fixed changes message, and any other direction
                // fills the connection's user email into NewDataIsAvailable; the outer "{0}"
                // format passes that string through unchanged.
                return string.Format("{0}", activeConnection.Direction == ConnectionDirection.FromEvnolio ? Resources.MsgHasChanges : string.Format(Resources.NewDataIsAvailable, activeConnection.UserEmail));
            }
        }

        /// <summary>
        /// Each call adds one more handler, so it should be paired with EndProgress; two calls
        /// without an EndProgress between them make every report set Progress twice.
        /// </summary>
        public void StartProgress()
        {
            if(SDKManager.Progress != null)
                SDKManager.Progress.ProgressChanged += ProgressChanged;
        }

        public void EndProgress()
        {
            if (SDKManager.Progress != null)
                SDKManager.Progress.ProgressChanged -= ProgressChanged;
        }

        public void UpdateStatus()
        {
            // With no connection, the last-sent notice is hidden and the has-changes binding is
            // refreshed, and it then reads false.
            if (activeConnection == null)
            {
                // Clear notify messages
                LastSentReceiveNotifyVisible = false;
                OnPropertyChanged("HasChangesNotifyVisible");
                return;
            }

            DateTime today = DateTime.Now;

            if (notificationTimer == null)
                InitNotificationTimer();
            else
                notificationTimer.Stop();

            // Example: a gap of 3 hours 5 minutes gives a 10-minute interval and the elapsed text
            // "3 hours, 5 minutes".
            TimeSpan diff = today - activeConnection.ConnectionLastUpdatedDate;
            int interval = GetInterval(diff);

            // A gap of a day or more leaves the timer stopped and switches the label to an
            // absolute time in the current culture. This text shows ServerLastUpdatedDate, while
            // the gap itself is measured from ConnectionLastUpdatedDate.
            if (interval < 0)
            {
                LastSentReceiveLabelContent = string.Format("Last updated {0}", activeConnection.ServerLastUpdatedDate.ToString(CultureInfo.CurrentCulture));
                LastSentReceiveNotifyVisible = IsNotifyVisible;
                OnPropertyChanged("LastSentReceiveLabelContent");
                OnPropertyChanged("HasChangesLabelContent");
                OnPropertyChanged("HasChangesNotifyVisible");
                return;
            }
            notificationTimer.Interval = interval;

            // MsgLastSentReceived receives the lowercased direction word and the readable elapsed
            // time.
            LastSentReceiveLabelContent = string.Format(Resources.MsgLastSentReceived,
                                  activeConnection.Direction == ConnectionDirection.FromEvnolio
                                      ? Resources.ReceivedFromEvnolio.ToLower()
                                      : Resources.SentToEvnolio.ToLower(),
                                  ToReadableString(diff));
            LastSentReceiveNotifyVisible = IsNotifyVisible;

            OnPropertyChanged("LastSentReceiveLabelContent");
            OnPropertyChanged("HasChangesLabelContent");
            OnPropertyChanged("HasChangesNotifyVisible");

            notificationTimer.Start();
        }

        private void ProgressChanged(object o, int value)
        {
            Progress = value;
        }

        /// <summary>
        /// Joins the non-zero day, hour, minute and second parts with commas and uses a singular
        /// word for a count of 1. For example, 1 day, 0 hours, 2 minutes and 0 seconds first gives
        /// "1 day, 2 minutes, ", which is then trimmed.
        /// </summary>
        private static string ToReadableString(TimeSpan span)
        {
            string formatted = string.Format("{0}{1}{2}{3}",
                span.Duration().Days > 0 ? string.Format("{0:0} day{1}, ", span.Days, span.Days == 1 ? string.Empty : "s") : string.Empty,
                span.Duration().Hours > 0 ? string.Format("{0:0} hour{1}, ", span.Hours, span.Hours == 1 ? string.Empty : "s") : string.Empty,
                span.Duration().Minutes > 0 ? string.Format("{0:0} minute{1}, ", span.Minutes, span.Minutes == 1 ? string.Empty : "s") : string.Empty,
                span.Duration().Seconds > 0 ? string.Format("{0:0} second{1}", span.Seconds, span.Seconds == 1 ? string.Empty : "s") : string.Empty);

            // A trailing separator is left whenever the last non-zero part is not the seconds.
            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);

            // A span of under one second has no parts at all, so it shows as "0 seconds".
            if (string.IsNullOrEmpty(formatted)) formatted = "0 seconds";

            return formatted;
        }

        private void InitNotificationTimer()
        {
            notificationTimer = new Timer();
            notificationTimer.Elapsed += NotificationTimer_Elapsed;
        }

        /// <summary>
        /// The interval keeps the displayed unit current: at 45 seconds the label refreshes every
        /// second. The -1 result tells UpdateStatus to stop refreshing and show a date instead.
        /// </summary>
        private int GetInterval(TimeSpan diff)
        {
            // Update notification time after: 
            if (diff.Duration().Days > 0)
            {
                return -1;
            }
            if (diff.Duration().Hours > 0)
            {
                return 10 * 60 * 1000; // 10 minutes
            }
            if (diff.Duration().Minutes > 0)
            {
                return 60 * 1000; // 1 minute
            }
            return 1000; // 1 second
        }

        private void NotificationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Reads the field directly, so it reflects the last value the Progress setter stored.
        /// </summary>
        private bool IsNotifyVisible
        {
            get
            {
                return progress <= 0 || progress >= 100;
            }
        }
    }
}
