namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Describes object for the purpose of the change detection
    /// </summary>
    [System.Serializable]
    public class ScObject : System.ICloneable
    {
        // -------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ScObject"/> class.
        /// </summary>
        public ScObject()
        {
        }
        // -------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public string ObjectType
        {
            // Unvalidated field-backed property; null is allowed.
            get { return m_objectType; }
            set { m_objectType = value; }
        }
        // -------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the object path.
        /// </summary>
        /// <value>The object path.</value>
        public string ObjectPath
        {
            get { return m_objectPath; }
            set { m_objectPath = value; }
        }
        // -------------------------------------------------------------------------------
        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>The details.</value>
        public System.Collections.Generic.ICollection<ScObjectProperty> Details
        {
            // Exposes the live collection; callers fill it in place.
            get { return m_details; }
        }
        // -------------------------------------------------------------------------------
        /// <summary>
        /// Sets the details.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetDetails( System.Collections.Generic.ICollection<ScObjectProperty> value )
        {
            // Private setter exists only so Clone can give the copy its own collection.
            m_details = value;
        }
        // -------------------------------------------------------------------------------
        #region ICloneable Members
        public object Clone()
        {
            // The shallow copy shares m_details with the source until SetDetails replaces it
            // below.
            ScObject result = ( ScObject )this.MemberwiseClone();
            // Without a new collection the copy would add clones into the source's own list while
            // iterating it.
            result.SetDetails( new System.Collections.ObjectModel.Collection<ScObjectProperty>() );
            // Each stored property is copied field by field, so the copy shares no item with the
            // source.
            foreach( ScObjectProperty detail in this.Details )
                result.Details.Add( new ScObjectProperty { Name = detail.Name, InternalName = detail.InternalName, Value = detail.Value } );
            return result;
        }
        #endregion
        // -------------------------------------------------------------------------------
        /// <summary>
        /// The object type
        /// </summary>
        private string m_objectType;
        /// <summary>
        /// The object path
        /// </summary>
        private string m_objectPath;
        /// <summary>
        /// The details
        /// </summary>
        private System.Collections.Generic.ICollection<ScObjectProperty> m_details = new System.Collections.ObjectModel.Collection<ScObjectProperty>();
        // -------------------------------------------------------------------------------
    }
};
