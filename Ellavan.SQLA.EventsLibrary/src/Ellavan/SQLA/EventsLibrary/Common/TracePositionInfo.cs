/*
 * Pairs a trace's identity with its last known position so that XmlSerializer can save and reload
 * both together; it relies on the parameterless constructor and public setters. The constructor
 * stores the given references, so changing those objects later also changes what this instance
 * holds. Both properties can be null, because the default constructor leaves them unset.
 */
using System;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    [Serializable]
    public class TracePositionInfo
    {	
        private TraceId _TraceId;
        private TracePosition _TracePosition;
 
        /// <summary>For XmlSerializer (TraceInfoRw's file).</summary>
        public TracePositionInfo()
        {
        }

        public TracePositionInfo(TraceId traceId, TracePosition tracePosition)
        {
            this.TraceId = traceId;
            this.TracePosition = tracePosition;
        }
        
        /// <summary> Trace unique  identifier</summary>
        public TraceId TraceId 
        { 
        	get { return _TraceId; } 
        	set { _TraceId = value; } 
        }
        
        /// <summary>Trace current position</summary>
        public TracePosition TracePosition 
        {
        	get { return _TracePosition; }
        	set { _TracePosition = value; } 
        }
    }
}
