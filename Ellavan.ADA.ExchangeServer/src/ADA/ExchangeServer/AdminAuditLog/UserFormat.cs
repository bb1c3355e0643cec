using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// Represents an object for storing user name format.
    /// </summary>
    public class UserFormat
    {
        /// <summary>
        /// Gets or sets a property name.
        /// </summary>
        [XmlAttribute]
        public string Name = string.Empty;

        /// <summary>
        /// Gets or sets a property value.
        /// </summary>
        [XmlAttribute]
        public string Value = string.Empty;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public UserFormat()
        { }

        /// <summary>
        /// Creates a new instance of <see cref="UserFormat"/>.
        /// </summary>
        /// <param name="Name">Property name.</param>
        /// <param name="Value">Property value.</param>
        public UserFormat(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }
}
