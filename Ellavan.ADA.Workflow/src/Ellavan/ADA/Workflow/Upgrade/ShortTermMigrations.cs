// Added: the two migrations StaPathUpdater starts, lost from the tree; both are ShortTermMigration
// for one scope. A new archive path takes the whole short-term data (Migrate); the same path only
// the files of the current state (the newest GP snapshot), copied, the source staying in place.
namespace Ellavan.ADA.Workflow.Upgrade
{
    public class EntireShortTermMigration : ShortTermMigration
    {
        public EntireShortTermMigration(string oldStaPath, string oldItemPath, string newStaPath, string domain)
            : base(oldStaPath, oldItemPath, newStaPath, domain)
        {
        }

        public void MoveShortTerm()
        {
            Migrate();
        }
    }

    public class CurrentShortTermMigration : ShortTermMigration
    {
        private readonly string _oldItemPath;
        private readonly string _newItemPath;

        public CurrentShortTermMigration(string oldStaPath, string oldItemPath, string newStaPath, string domain)
            : base(oldStaPath, oldItemPath, newStaPath, domain)
        {
            _oldItemPath = oldItemPath;
            _newItemPath = Ellavan.ADA.Common.Repository.RepositoryHelper.CreateRepositoryPath(newStaPath, domain);
        }

        public void CopyCurrentFiles()
        {
            CopyCurrentGpSnapshot(_oldItemPath, _newItemPath);
        }
    }
}
