namespace Ellavan.ADA.AuditDataModel
{

    /// <summary>
    /// Holds the origin and potential confidentiality of the information.
    /// </summary>
    public enum InformationSource
    {
        /// <summary>
        /// the information is coming from an Active Directory shadow and regarded as
        /// a trustworthy source. It reprents the state of the Active Directory of the
        /// present time
        /// </summary>
        ActiveDirectory,

        /// <summary>
        /// The members have no explicit values, so they are 0, 1 and 2 in declaration order;
        /// inserting a member would shift the stored numbers of the ones after it.
        /// </summary>
        AAL,

        /// <summary>
        /// the information is coming from the event log which is considered to be a
        /// second hand source of information.
        /// </summary>
        Event,

        /// <summary>
        /// The names 011 gives the event-log source (WorkstationHelper, NonSystemSubjectFilter)
        /// and the Exchange admin audit log source (Exchange2010 BaseCmdletProcessor): the same
        /// values as Event and AAL.
        /// </summary>
        EventLog = Event,
        Exchange = AAL,

        /// <summary>
        /// A source not known: a new value after Event. 011's AAL who-updater creates its subjects
        /// with it (IS_Undefined) and 011's NonSystemSubjectFilter lets it pass beside EventLog.
        /// Windows is 011's name for the Windows event-log source: the same value as Event.
        /// </summary>
        Unknown = 3,
        IS_Undefined = Unknown,
        Windows = Event,
    }
}
