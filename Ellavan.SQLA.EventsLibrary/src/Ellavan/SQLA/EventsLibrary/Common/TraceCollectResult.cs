/*
 * Carries the outcome of collecting one trace from one server. The trace id and server are fixed
 * at construction, while the reached position, a warning text and an exception are set afterwards
 * by whoever runs the collection. Equality, hashing and the == and != operators look only at
 * TraceId, so two results for the same trace compare equal whatever their position, warning or
 * error.
 */
using System;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    public class TraceCollectResult : IEquatable<TraceCollectResult>
    {
        readonly IServer _Server;
        readonly TraceId _TraceId;
        TracePosition _TracePosition;
        string _Warning;
        Exception _Error;
        
        /// <summary>
        /// Neither argument is checked for null; a null traceId makes equality fall back to
        /// comparing the two ids with object.Equals, and makes the hash code 0.
        /// </summary>
        public TraceCollectResult(TraceId traceId, IServer server)
        {
            _TraceId = traceId;
            _Server = server;
        }
    
        public IServer Server { get { return _Server; } }
        public TraceId TraceId { get { return _TraceId; } }
        public TracePosition TracePosition { get { return _TracePosition; } set { _TracePosition = value; } }
        public string Warning { get { return _Warning; } set {_Warning = value; } }
        public Exception Error { get { return _Error; } set { _Error = value; } }
        public bool HasError { get { return Error != null; } }
        /// <summary>
        /// An empty string counts the same as null, so setting Warning to "" reports no warning.
        /// </summary>
        public bool HasWarning { get { return !String.IsNullOrEmpty(Warning); } }

        public bool Equals(TraceCollectResult other)
        {
            if (other == null)
                return false;

            // When either id is null, object.Equals is true only when both are null, so two
            // results without an id compare equal.
            if (this.TraceId == null || other.TraceId == null)
                return object.Equals(this.TraceId, other.TraceId);

            return this.TraceId.Equals(other.TraceId);
        }

        public override bool Equals(object obj)
        {
            TraceCollectResult other = obj as TraceCollectResult;
            if (other == null)
                return false;
            return this.Equals(other);
        }

        public override int GetHashCode()
        {
            if (this.TraceId == null)
                return 0;
            return this.TraceId.GetHashCode();
        }

        public static bool operator ==(TraceCollectResult left, TraceCollectResult right)
        {
            // The casts to object keep this check from calling the operator again; with a null
            // side, the result is true only if both sides are null.
            if (((object)left == null) || ((object)right == null))
            {
                return object.Equals(left, right);
            }

            return left.Equals(right);
        }

        public static bool operator !=(TraceCollectResult left, TraceCollectResult right)
        {
            return !(left == right);
        }
    }
}
