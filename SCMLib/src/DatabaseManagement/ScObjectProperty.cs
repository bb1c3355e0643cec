namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Describes property - value pair for the object
    /// </summary>
    [System.Serializable]
    public class ScObjectProperty
    {
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Display name; InternalName holds the other name form and neither is checked or kept
            // in step.
            get { return m_name; }
            set { m_name = value; }
        }
        // ---------------------------------------------------------------------
		/// <summary>
		/// Gets or sets the name of the internal.
		/// </summary>
		/// <value>The name of the internal.</value>
		public string InternalName
		{
			// Independent of Name; may be null when only Name is set.
			get { return m_internalName; }
			set { m_internalName = value; }
		}

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            // Value is stored as text whatever the property's real type.
            get { return m_value; }
            set { m_value = value; }
        }
		// ---------------------------------------------------------------------
		/// <summary>
		/// The name
		/// </summary>
		private string m_name;

		/// <summary>
		/// Internal Name
		/// </summary>
		private string m_internalName;

		/// <summary>
		/// The value
		/// </summary>
		private string m_value;
		// ---------------------------------------------------------------------
    }
};
