// Written from its callers (ADChanges.GetChangesSummary, 017 GPChanges and GPChangeBuilder): the
// counts of added, removed and modified objects in one set of changes.
namespace Ellavan.ADA.Common.Data
{
    public class ChangesSummary
    {
        public int Added;
        public int Removed;
        public int Modified;
    }
}
