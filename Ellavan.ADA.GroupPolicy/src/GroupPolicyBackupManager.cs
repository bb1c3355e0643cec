/*
 * Exposes the Group Policy backups stored under a repository path; Backups calls Load on the
 * repository each time it is read and caches nothing.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using Ellavan.ADA.Common.Repository;

    internal class GroupPolicyBackupManager : GroupPolicyFileManager
    {
        public GroupPolicyBackupManager(string repositoryPath) : base(repositoryPath)
        {
        }

        public string[] Backups
        {
            get
            {
                return Load(this.Repository);
            }
        }
    }
}
