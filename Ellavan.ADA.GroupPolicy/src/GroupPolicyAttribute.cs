namespace Ellavan.ADA.GroupPolicy 
{
    using System;

    /// <summary>
    /// Represents SD Attribute
    /// </summary>
    internal class GroupPolicyAttribute
    {
        private string m_key;
        private string m_value;

        /// <summary>
        /// Gets or sets GPO SD attribute key.
        /// </summary>
        /// <value>
        ///   <c>The value.</c>
        /// </value>
        public string Key
        {
            get { return this.m_key; }
            set { this.m_key = value; }
        }

        /// <summary>
        /// Gets or sets GPO SD attribute value.
        /// </summary>
        /// <value>
        ///   <c>The value.</c>
        /// </value>
        public string Value
        {
            get { return this.m_value;}
            set { this.m_value = value; }
        }

    }
}
