/*
 * Times a block from construction to Dispose, so it fits a using statement. A message of "Load"
 * yields "Load:  '1.5' sec ." with a double space, and without a message the line starts with a
 * space.
 */
using System;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Tracing
{
    public class TimeDiagnostic : IDisposable
    {
        private readonly String _finishMessage;
        private Stopwatch _stopWatch;

        public TimeDiagnostic ( string finishMessage = null)
        {
            _finishMessage = finishMessage == null? string.Empty : finishMessage + ": ";
            this._stopWatch = Stopwatch.StartNew();
        }

        private Stopwatch MeasuringTime
        {
            get { return _stopWatch; }

        }


        public void Dispose()
        {
            MeasuringTime.Stop();
            Trace.TraceInformation(String.Format(String.Format("{0} '{1}' sec .", _finishMessage, MeasuringTime.Elapsed.TotalSeconds)));
        }
    }
}
