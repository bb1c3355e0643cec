/*
 * Holds a folder's id and path name as a serializable pair; DataExtractor.UpdateEvent creates
 * these for an event's source folders.
 */
namespace Ellavan.NOMBA
{
    using System;

    /// <summary>
    /// XmlAttribute makes XmlSerializer write both values as attributes rather than as child
    /// elements.
    /// </summary>
    [Serializable]
    public class MailboxAuditLogFolder
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get { return this.id; } set { this.id = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public string PathName { get { return this.pathName; } set { this.pathName = value; } }

        #region Private Fields
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string id;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string pathName;
        #endregion
    }
}
