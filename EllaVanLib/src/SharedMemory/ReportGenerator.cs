// Part of the product's EllaVanLib assembly, missing from the tree: the listener that follows a report
// run's progress in the shared memory channel named by pbar_values and raises PercentCompletedChanged
// for each record, for as long as Check_Progress_and_Status is raised. A record is
// "percent;status;min;max;style". Only the members the providers call.
using System;
using System.Threading;

namespace EllaVanLib.SharedMemory
{
    public class PercentCompletedEventArgs : EventArgs
    {
        public int PercentCompleted { get; set; }
        public string Status { get; set; }
        public int PB_min { get; set; }
        public int PB_max { get; set; }
        public string pbStyle { get; set; }
    }

    public class ReportGenerator
    {
        public static volatile bool Check_Progress_and_Status;

        /// <summary>Milliseconds between two reads of the channel; 0 reads as often as 100 ms.</summary>
        public int FrequencyOfQueryToPB { get; set; }

        /// <summary>The name of the shared memory channel with the progress records.</summary>
        public string pbar_values { get; set; }

        /// <summary>The handler of PercentCompletedChanged (092 names it).</summary>
        public delegate void PercentCompletedChangedEventHandler(object sender, PercentCompletedEventArgs e);

        public event PercentCompletedChangedEventHandler PercentCompletedChanged;

        public void Progressed_Reporting()
        {
            SharedMemoryClass sm = new SharedMemoryClass(pbar_values ?? string.Empty);
            string last = null;
            while (Check_Progress_and_Status)
            {
                string record = sm.ReadFromSM();
                if (record != last)
                {
                    last = record;
                    PercentCompletedEventArgs e = Parse(record);
                    if (e != null && PercentCompletedChanged != null)
                        PercentCompletedChanged(this, e);
                }
                Thread.Sleep(Math.Max(FrequencyOfQueryToPB, 100));
            }
        }

        private static PercentCompletedEventArgs Parse(string record)
        {
            string[] parts = (record ?? string.Empty).Split(';');
            int percent, min = 0, max = 100;
            if (parts.Length < 1 || !int.TryParse(parts[0], out percent))
                return null;
            if (parts.Length > 2) int.TryParse(parts[2], out min);
            if (parts.Length > 3) int.TryParse(parts[3], out max);
            return new PercentCompletedEventArgs
            {
                PercentCompleted = Math.Min(Math.Max(percent, min), max),
                Status = parts.Length > 1 ? parts[1] : string.Empty,
                PB_min = min,
                PB_max = max,
                pbStyle = parts.Length > 4 ? parts[4] : string.Empty
            };
        }
    }

    public class ReportResultEventArgs : EventArgs
    {
        public ReportResultEventArgs(bool isxod)
        {
            this.isxod = isxod;
        }

        /// <summary>True when the report run succeeded.</summary>
        public bool isxod { get; }
    }
}
