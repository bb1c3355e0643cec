/*
 * Identifies a trace by a server id string and a trace name, and gives change processing its
 * source text through GetSourceString. Equals, == and != compare both strings and handle nulls, so
 * the type can serve as a dictionary key once both parts are set. The parameterless constructor
 * and public setters let XmlSerializer rebuild it from a file.
 */
using System;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    [Serializable]
    public class TraceId: ISourceInfo, IEquatable<TraceId>
    {
        private string _Server;
        private string _TraceName;
        
        /// <summary>For XmlSerializer (TraceInfoRw's file).</summary>
        public TraceId()
        {
        }

        /// <summary>
        /// Only the server's Id string is kept, not the IServer itself, so the object stays a pair
        /// of strings that can be serialized.
        /// </summary>
        public TraceId(IServer server, string traceName)
        {
            Server = server.Id;
            TraceName = traceName;
        }
        
        public string Server { get { return _Server; } set { _Server = value; } }
        public string TraceName { get { return _TraceName; } set { _TraceName = value; } }

        public override string ToString()
        {
            return "Server: " + Server + ", TraceId: " + TraceName;
        }
        
        public string GetSourceString()
        {
            return this.ToString();
        }

        public bool Equals(TraceId other)
        {
            if (other == null)
                return false;

            // string.Equals treats two nulls as equal, so ids whose null parts match compare
            // equal.
            if (string.Equals(Server, other.Server) && string.Equals(TraceName, other.TraceName))
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TraceId))
                return false;
            return Equals((TraceId)obj);
        }

        public override int GetHashCode()
        {
            // Both parts must be non-null here, because GetHashCode is called on each of them
            // directly.
            return Server.GetHashCode() ^ TraceName.GetHashCode();
        }

        public static bool operator ==(TraceId left, TraceId right)
        {
            if (((object)left == null) || ((object)right == null))
            {
                return object.Equals(left, right);
            }

            return left.Equals(right);
        }

        public static bool operator !=(TraceId left, TraceId right)
        {
            return !(left == right);
        }
    }
}
