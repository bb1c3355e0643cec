using System;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeAuditDataModel
{
    /// <summary>
    /// Stores the information about the particular object property values.
    /// </summary>
     [Serializable]
    public class ChangeDetail
    {
		private string propertyName;
		private string propertyNameInternal;
		private List<string> previousValues;
		private List<string> currentValues;
		private DetailValueType propertyType;

		/// <summary>
		/// Both value lists exist from construction and have no setters, so they are never null;
		/// callers add to them.
		/// </summary>
		public ChangeDetail()
        {
            this.previousValues = new List<string>();
            this.currentValues = new List<string>();
        }

        /// <summary>
        /// If property values are single valued, then specifies the property name.
        /// If property values are multivalued, then specifies the adding/removing flag.
        /// </summary>
        public string PropertyName
        {
			// For multivalued properties this holds an adding/removing flag rather than a name, so
			// check PropertyType before treating it as a name.
			get { return this.propertyName; }
			set { this.propertyName = value; }
        }

        /// <summary>
        /// Internal name of the property
        /// </summary>
        public string PropertyNameInternal
        {
			get { return this.propertyNameInternal; }
			set { this.propertyNameInternal = value; }
        }

        /// <summary>
        /// Contains the property value before change.
        /// </summary>
        public List<string> PreviousValues
        {
			get { return this.previousValues; }
        }

        /// <summary>
        /// Contains the property value after change.
        /// </summary>
        public List<string> CurrentValues
        {
			get { return this.currentValues; }
        }

        /// <summary>
        /// Defaults to SingleValued, the first enum member, when never set.
        /// </summary>
        public DetailValueType PropertyType
        {
			get { return this.propertyType; }
			set { this.propertyType = value; }
        }
    }
}
