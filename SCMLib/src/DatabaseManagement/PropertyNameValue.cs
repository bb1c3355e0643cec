namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Stands for pair of property name and new value
    /// </summary>
    [System.Serializable]
    public class PropertyNameValue : PropertyNameChange
    {
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public virtual string Value
        {
            // Plain field-backed property; virtual so subclasses can change how the value is
            // stored or read, with no check or conversion here.
            get { return m_value; }
            set { m_value = value; }
        }
        // ---------------------------------------------------------------------
        public override ScDetailsTypes DetailType
        {
            // Fixed tag that tells consumers of IScDetail which concrete pair type this is; keep
            // it in step with the class.
            get { return ScDetailsTypes.PropertyNameValue; }
        }
		// ---------------------------------------------------------------------
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current.</returns>
		public override string ToString()
		{
			// A null Name or Value concatenates as empty text, so this never throws on unset
			// members.
			return "Property name=" + this.Name + " with value=" + this.Value;
		}
        // ---------------------------------------------------------------------
        /// <summary>
        /// The value
        /// </summary>
        private string m_value;
        // ---------------------------------------------------------------------
    }
};
