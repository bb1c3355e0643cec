/*
 * Holds one source item of an audit event as three strings: its folder path, its id and its
 * subject.
 */
namespace Ellavan.NOMBA
{
    using System;

    /// <summary>
    /// DataExtractor.UpdateEvent creates one instance for each extracted dictionary that has all of
    /// SourceItemId, SourceItemSubject and SourceItemFolderPathName, so a partial entry never
    /// produces an object. The XmlAttribute markings make XmlSerializer write each value as an
    /// attribute.
    /// </summary>
    [Serializable]
    public class MailboxAuditLogSourceItem
    {
        [System.Xml.Serialization.XmlAttribute]
        public string SourceItemFolderPathName { get { return this.sourceItemFolderPathName; } set { this.sourceItemFolderPathName = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public string SourceItemId { get { return this.sourceItemId; } set { this.sourceItemId = value; } }
        [System.Xml.Serialization.XmlAttribute]
        public string SourceItemSubject { get { return this.sourceItemSubject; } set { this.sourceItemSubject = value; } }

        #region Private Fields
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string sourceItemFolderPathName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string sourceItemId;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string sourceItemSubject;
        #endregion
    }
}
