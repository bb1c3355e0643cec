using System;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeAuditDataModel
{
    /// <summary>
    /// Stores the information about the particular object property values.
    /// </summary>
     [Serializable]
     public class ChangeObjectProperty
    {
		private string key;
		private List<string> values = new List<string>();

		/// <summary>
		/// The key is stored as given, null included; Values starts empty.
		/// </summary>
		public ChangeObjectProperty(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// If property values are single valued, then specifies the property name.
        /// If property values are multivalued, then specifies the adding/removing flag.
        /// </summary>
        public string Key
        {
			get { return this.key; }
			set { this.key = value; }
        }

        /// <summary>
        /// Contains the property values after adding/removing.
        /// </summary>
        public List<string> Values
        {
			// Read-only reference; callers fill the existing list instead of replacing it.
			get { return this.values; }
        }
    }
}
