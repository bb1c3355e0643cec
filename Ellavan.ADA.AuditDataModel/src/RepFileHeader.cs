namespace Ellavan.ADA.AuditDataModel
{
    using System;
    /// <summary>
    /// rep.info file header
    /// </summary>
    [Serializable]
    public class RepFileHeader
    {
        // Version of the rep file
        public int iVersion;
        // DN of Configuration container
        public string configurationDN = String.Empty;
        // DN of Schema container
        public string schemaDN = String.Empty;
    }
}
