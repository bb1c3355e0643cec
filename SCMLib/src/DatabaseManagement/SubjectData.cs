namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Describes who and when changed object
    /// </summary>
    [System.Serializable]
    public class SubjectData : System.ICloneable
    {
        // ---------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SubjectData"/> class.
        /// </summary>
        public SubjectData()
        {
            // Who and When default to Normal accuracy; the other three default to NotApplicable
            // until a source fills them in.
            this.WhoAccuracy = PropertyAccuracy.Normal;
            this.WhenAccuracy = PropertyAccuracy.Normal;
            this.WorkstationAccuracy = PropertyAccuracy.NotApplicable;
            this.WorkstationMacAddressAccuracy = PropertyAccuracy.NotApplicable;
            this.ProcessPathAccuracy = PropertyAccuracy.NotApplicable;
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SubjectData"/> class.
        /// </summary>
        /// <param name="who">Account name.</param>
        /// <param name="when">When the change was made.</param>
        public SubjectData( string who, System.DateTime when ) : this()
        {
            // The parameterless constructor runs first, so accuracies are set before these values.
            this.Who = who;
            // Documented as UTC, but the Kind of the passed DateTime is not checked or converted.
            this.When = when;
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the account name of the user who made the change.
        /// </summary>
        /// <value>The who.</value>
        public string Who
        {
            get { return m_who; }
            set { m_who = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the accuracy of the <see cref="SubjectData.Who"/> property.
        /// </summary>
        /// <value>The who accuracy.</value>
        public PropertyAccuracy WhoAccuracy
        {
            get { return m_whoAccuracy; }
            set { m_whoAccuracy = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the UTC time when the change was made.
        /// </summary>
        /// <value>The when.</value>
        public System.DateTime When
        {
            // Default is DateTime.MinValue when never set.
            get { return m_when; }
            set { m_when = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the accuracy of <see cref="SubjectData.When"/> property.
        /// </summary>
        /// <value>The when accuracy.</value>
        public PropertyAccuracy WhenAccuracy
        {
            get { return m_whenAccuracy; }
            set { m_whenAccuracy = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the workstation from which the change was made.
        /// </summary>
        /// <value>The workstation.</value>
        public string Workstation
        {
            // Optional; WorkstationAccuracy should be raised from NotApplicable when this is
            // filled.
            get { return m_workstation; }
            set { m_workstation = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the accuracy of <see cref="SubjectData.Workstation"/> property.
        /// </summary>
        /// <value>The workstation accuracy.</value>
        public PropertyAccuracy WorkstationAccuracy
        {
            get { return m_workstationAccuracy; }
            set { m_workstationAccuracy = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the MAC-address of the workstation from which the change was made.
        /// </summary>
        /// <value>The workstation mac address.</value>
        public string WorkstationMacAddress
        {
            // Stored as given text; no format is enforced.
            get { return m_workstationMacAddress; }
            set { m_workstationMacAddress = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the accuracy of <see cref="SubjectData.WorkstationMacAddress"/> property.
        /// </summary>
        /// <value>The workstation mac address accuracy.</value>
        public PropertyAccuracy WorkstationMacAddressAccuracy
        {
            get { return m_workstationMacAddressAccuracy; }
            set { m_workstationMacAddressAccuracy = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the process path.
        /// </summary>
        /// <value>The process path.</value>
        public string ProcessPath
        {
            // Optional like Workstation; paired with ProcessPathAccuracy.
            get { return m_processPath; }
            set { m_processPath = value; }
        }
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the accuracy of <see cref="SubjectData.ProcessPath"/> property.
        /// </summary>
        /// <value>Property accuracy</value>
        public PropertyAccuracy ProcessPathAccuracy
        {
            get { return m_processPathAccuracy; }
            set { m_processPathAccuracy = value; }
        }
        // ---------------------------------------------------------------------
        #region ICloneable Members
        public object Clone()
        {
            // All fields are strings, enums or a DateTime, so a shallow copy is a full independent
            // copy.
            return this.MemberwiseClone();
        }
        #endregion
        // ---------------------------------------------------------------------
        /// <summary>
        /// The who
        /// </summary>
        private string m_who;
        /// <summary>
        /// The who accuracy
        /// </summary>
        private PropertyAccuracy m_whoAccuracy;
        /// <summary>
        /// The when
        /// </summary>
        private System.DateTime m_when;
        /// <summary>
        /// The when accuracy
        /// </summary>
        private PropertyAccuracy m_whenAccuracy;
        /// <summary>
        /// The workstation
        /// </summary>
        private string m_workstation;
        /// <summary>
        /// The workstation accuracy
        /// </summary>
        private PropertyAccuracy m_workstationAccuracy;
        /// <summary>
        /// The workstation MAC - address
        /// </summary>
        private string m_workstationMacAddress;
        /// <summary>
        /// The workstation MAC - address accuracy
        /// </summary>
        private PropertyAccuracy m_workstationMacAddressAccuracy;
        /// <summary>
        /// Path to the process
        /// </summary>
        private string m_processPath;
        /// <summary>
        /// The process path property accuracy
        /// </summary>
        private PropertyAccuracy m_processPathAccuracy;
        // ---------------------------------------------------------------------
    }
};
