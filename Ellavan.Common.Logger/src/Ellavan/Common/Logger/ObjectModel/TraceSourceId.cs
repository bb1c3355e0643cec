using System;

namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// Written for the build: names a trace source. Listeners key their source levels by it, so two
    /// ids with the same name are the same source. Default has an empty name and writes to the
    /// file without a category part.
    /// </summary>
    public sealed class TraceSourceId : IEquatable<TraceSourceId>
    {
        public static readonly TraceSourceId Default = new TraceSourceId(string.Empty);

        public TraceSourceId(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; }

        public bool Equals(TraceSourceId other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TraceSourceId);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
