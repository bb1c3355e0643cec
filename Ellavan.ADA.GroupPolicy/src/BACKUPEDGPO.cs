/*
 * Serializable record of a backed-up policy's display name, GUID and backup directory.
 */
using System;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]
    public class BACKUPEDGPO
    {
        public string m_strDisplayName;
        public string m_strGUID;
        public string m_strBackupDir;
    }
}
