using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// DirSync matching: the changes made by the flagged (Exchange computer) accounts are set aside
    /// from the DirSync changes, whole for added and removed objects, detail by detail for modified ones.
    /// </summary>
    public class P014DirSyncMatcherTests
    {
        private static ADChangeElem Change(ChangeType type, string path, params ADChangeDetails[] details)
        {
            var change = new ADChangeElem { ctChangeType = type, strObjectPath_New = path, strObjectGuid = path };
            foreach (var detail in details)
                change.arrDetails.Add(detail);
            return change;
        }

        private static ADChangeDetails Detail(string property, string who)
        {
            var detail = new ADChangeDetails { strPropName = property, strPropName_Full = property };
            detail.hWhoChanged[who] = true;
            return detail;
        }

        private static ChangesPocketManager Manager()
        {
            return new ChangesPocketManager(new ComputerAccountComparer(new List<string> { "EXCH01" }));
        }

        [Fact]
        public void AddedAndRemovedObjectsOfTheFlaggedAccountArePocketedWhole()
        {
            var created = Change(ChangeType.Created, "ou=a/user1");
            created.hWhoChanged[@"DOM\EXCH01$"] = true;
            var removed = Change(ChangeType.Removed, "ou=a/user2");
            removed.hWhoChanged[@"DOM\admin"] = true;
            var changes = new List<ADChangeElem> { created, removed };

            var pocketed = (IList<ADChangeElem>)Manager().GetProblematicChanges(changes, null, null, true);

            Assert.Same(created, pocketed.Single());
            Assert.Same(removed, changes.Single());
        }

        [Fact]
        public void ModifiedObjectsAreSplitByDetailAndEmptiedOnesLeave()
        {
            var mixed = Change(ChangeType.Modified, "ou=a/user1", Detail("mail", @"DOM\EXCH01$"), Detail("title", @"DOM\admin"));
            var allFlagged = Change(ChangeType.Modified, "ou=a/user2", Detail("proxyAddresses", "EXCH01"));
            var changes = new List<ADChangeElem> { mixed, allFlagged };

            var pocketed = (IList<ADChangeElem>)Manager().GetProblematicChanges(changes, null, null, true);

            Assert.Equal(new[] { "proxyAddresses", "mail" },
                pocketed.Select(c => ((ADChangeDetails)c.arrDetails[0]).strPropName).ToArray());
            Assert.True(pocketed.SelectMany(c => c.arrDetails.Cast<ADChangeDetails>()).All(d => d.bRepeat));
            Assert.Same(mixed, changes.Single());
            Assert.Equal("title", ((ADChangeDetails)mixed.arrDetails.Cast<ADChangeDetails>().Single()).strPropName);
        }
    }
}
