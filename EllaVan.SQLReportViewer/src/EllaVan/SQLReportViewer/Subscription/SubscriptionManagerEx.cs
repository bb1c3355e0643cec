/*
 * Before the base Save overwrites each subscription's file, the LastRun stored in that file is
 * copied into the in-memory subscription. Rewriting the file therefore keeps the LastRun value
 * already on disk rather than the one held in memory. It builds the file name the same way as the
 * base class, from the encoded Name and Extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class SubscriptionManagerEx : SubscriptionManager
    {
        public SubscriptionManagerEx(string path)
            : base(path)
        {
        }

        public SubscriptionManagerEx(string path, string extension)
            : base(path, extension)
        {
        }

        public override void Save()
        {
            foreach (var subscription in base.Collection)
            {
                try
                {
                    var scheduleFilePath = System.IO.Path.Combine(this.Path, string.Format("{0}.{1}", XmlConvert.EncodeName(subscription.Name), Extension));
                    if (File.Exists(scheduleFilePath))
                    {
                        var subscriptionExisting = this.LoadSubscription(scheduleFilePath);
                        // A subscription with no file yet keeps its in-memory LastRun. If reading
                        // the existing file fails, the error is traced and the in-memory value is
                        // kept.
                        subscription.ScheduleInfo.LastRun = subscriptionExisting.ScheduleInfo.LastRun;
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
            // Runs after the LastRun copy, so the base Save writes the merged values.
            base.Save();
        }
    }
}
