namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Describes SCM event
    /// </summary>
    [System.Serializable]
    public class ScEvent : System.ICloneable
    {
        // ---------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ScEvent"/> class.
        /// </summary>
        public ScEvent()
        {
            // Every new event gets a fresh correlation id; setting the property afterwards
            // replaces it, and Clone keeps the source's id.
            this.SubjectCorrelationId = System.Guid.NewGuid();
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the type of the change.
        /// </summary>
        /// <value>The type of the change.</value>
        public ChangeType ChangeType
        {
            get { return m_changeType; }
            set { m_changeType = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public string ObjectType
        {
            get { return m_objectType; }
            set { m_objectType = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the object path.
        /// </summary>
        /// <value>The object path.</value>
        public string ObjectPath
        {
            get { return m_objectPath; }
            set { m_objectPath = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the object path in the local format.
        /// </summary>
        /// <value>The object path.</value>
        public string ObjectPathLocal
        {
            get { return m_objectPathLocal; }
            set { m_objectPathLocal = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>The details.</value>
        public System.Collections.Generic.ICollection<IScDetail> Details
        {
            // Read-only reference to the live collection: callers add and remove details directly,
            // and the field is only replaced by Clone.
            get { return m_details; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets the who data.
        /// </summary>
        /// <value>The who data.</value>
        public System.Collections.Generic.ICollection<SubjectData> WhoData
        {
            // Same as Details: the collection is exposed for in-place edits, not replaced.
            get { return m_whoData; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the subject correlation id.
        /// </summary>
        /// <value>The subject correlation id.</value>
        public System.Guid SubjectCorrelationId
        {
            get { return m_subjectCorrelationId; }
            set { m_subjectCorrelationId = value; }
        }
        // ---------------------------------------------------------------------
        #region ICloneable Members
        public object Clone()
        {
            // MemberwiseClone copies strings, the enum and the Guid, but would share both
            // collections; the next lines replace them so the copy can be edited independently.
            ScEvent result = ( ScEvent )this.MemberwiseClone();
            // Each detail is cloned too, so changes to a detail in the copy do not reach the
            // original.
            result.m_details = new System.Collections.ObjectModel.Collection<IScDetail>();
            foreach( IScDetail detail in this.Details )
                result.m_details.Add( ( IScDetail )detail.Clone() );
            // Subject entries are copied one by one through their own Clone, which is a shallow
            // copy of SubjectData.
            result.m_whoData = new System.Collections.ObjectModel.Collection<SubjectData>();
            foreach( SubjectData whoDatum in this.WhoData )
                result.WhoData.Add( ( SubjectData )whoDatum.Clone() );
            return result;
        }
        #endregion
        // ---------------------------------------------------------------------
        /// <summary>
        /// The change type
        /// </summary>
        private ChangeType m_changeType;
        /// <summary>
        /// The object type
        /// </summary>
        private string m_objectType;
        /// <summary>
        /// The object path
        /// </summary>
        private string m_objectPath;
        /// <summary>
        /// The object path in the local format
        /// </summary>
        private string m_objectPathLocal;
        /// <summary>
        /// The details
        /// </summary>
        private System.Collections.ObjectModel.Collection<IScDetail> m_details = new System.Collections.ObjectModel.Collection<IScDetail>();
        /// <summary>
        /// The who data
        /// </summary>
        private System.Collections.ObjectModel.Collection<SubjectData> m_whoData = new System.Collections.ObjectModel.Collection<SubjectData>();
        /// <summary>
        /// The subject correlation id
        /// </summary>
        private System.Guid m_subjectCorrelationId;
        // ---------------------------------------------------------------------
    }
};
