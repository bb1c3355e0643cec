using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Represent AD connection cookie.
    /// </summary>
    public class Cookie
    {
        /// <summary>
        /// Empty cookie.
        /// </summary>
        public static readonly Cookie Empty = new Cookie(null);

        /// <summary>
        /// Initializes a new instance of the <see cref="Cookie"/> class.
        /// </summary>
        public Cookie(byte[] value)
        {
            // Copies the array so that later changes to the caller's buffer do not alter the
            // cookie. Null stays null, which is how Empty is represented.
            Value = value != null ? value.ToArray() : null;
        }

        /// <summary>
        /// Get cookie value.
        /// </summary>
        public byte[] Value { get; private set; }
    }
}
