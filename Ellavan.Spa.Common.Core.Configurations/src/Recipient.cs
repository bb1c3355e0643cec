using System;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    /// <summary>
    /// A report e-mail recipient. Two recipients are equal when their addresses are, ignoring case,
    /// so a recipient kept across a save keeps its stored key and takes the new Enabled value.
    /// </summary>
    public class Recipient : IEquatable<Recipient>
    {
        public string Email { get; set; }

        public bool Enabled { get; set; }

        public bool Equals(Recipient other)
        {
            return other != null && string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as Recipient);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Email ?? string.Empty);
    }
}
