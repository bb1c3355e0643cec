/*
 * Describes how a trace is set up: its name, the event ids it captures and the filter strings used
 * when it starts. The parameterless constructor, public setters and XmlArrayItem attributes let
 * XmlSerializer store and reload it, and ToString prints all three parts. Identity rests on the
 * name alone, so two instances with the same name but different events or filters are equal and
 * hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    [Serializable]
    public class TraceInitInfo: IEquatable<TraceInitInfo>
    {
        private string _TraceName;
        private List<int> _EventIds;
        private List<string> _InitTraceFilters;
        
        /// <summary>For XmlSerializer (TraceInfoRw's file).</summary>
        public TraceInitInfo()
        {
        }

        /// <summary>
        /// The list references are stored as given, so changes the caller makes to those lists
        /// later show up here.
        /// </summary>
        public TraceInitInfo(string traceName, List<int> eventIds, List<string> initTraceFilters)
        {
            TraceName = traceName;
            EventIds = eventIds;
            InitTraceFilters = initTraceFilters;
        }
        
        public string TraceName { get { return _TraceName; } set { _TraceName = value; } }
        [XmlArrayItem]
        public List<int> EventIds { get { return _EventIds; } set { _EventIds = value; } }
        [XmlArrayItem]
        public List<string> InitTraceFilters { get { return _InitTraceFilters; } set { _InitTraceFilters = value;} }

        public override string ToString()
        {
            // For example, event ids [10, 12], name T and a null filter list give
            // {TraceName:T;EventIds:10, 12;InitTraceFilters:null}.
            string eventIds = EventIds == null ? "null" : string.Join(", ", EventIds.Select(x => x.ToString()).ToArray());
            string filters = InitTraceFilters == null ? "null" : string.Join(", ", InitTraceFilters.ToArray());
            return "{TraceName:" + TraceName + ";EventIds:" + eventIds + ";InitTraceFilters:" + filters + "}";
        }

        public bool Equals(TraceInitInfo other)
        {
            if (other == null)
                return false;

            // An other with a null or empty name never counts as equal; this instance's own
            // TraceName must be non-null, since Equals is called on it.
            if (string.IsNullOrEmpty(other.TraceName))
                return false;

            return this.TraceName.Equals(other.TraceName);
        }

        public override bool Equals(object obj)
        {
            TraceInitInfo other = obj as TraceInitInfo;
            if (other == null)
                return false;
            return this.Equals(other);
        }

        public override int GetHashCode()
        {
            // Requires a non-null TraceName.
            return TraceName.GetHashCode();
        }
    }
}
