/*
 * Marks how far a trace has been read, as an event time plus a sequence number, and gives change
 * processing its position text through GetPositionString. The class defines no equality of its
 * own, so two positions compare by reference unless the caller compares Time and Sequence.
 */
using System;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    [Serializable]
    public class TracePosition: IPositionInfo
    {
        private DateTime _Time;
        private long _Sequence;

        /// <summary>No position yet: DateTime.MinValue and sequence 0 (also what XmlSerializer builds).</summary>
        public TracePosition()
        {
        }

        public TracePosition(DateTime time, long sequence)
        {
            Time = time;
            Sequence = sequence;
        }
        
        public DateTime Time { get { return _Time; } set { _Time = value; } }
        public Int64 Sequence { get { return _Sequence; } set { _Sequence = value; } }

        public override string ToString()
        {
            // Time uses the current culture's default DateTime format, so the resulting text
            // differs between cultures.
            return string.Format("Time: {0}, Sequence: {1}", Time, Sequence);
        }
        
        public string GetPositionString()
        {
            return this.ToString();
        }
    }
}
