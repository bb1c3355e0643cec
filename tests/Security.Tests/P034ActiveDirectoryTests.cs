using System;
using Ellavan.Common.ActiveDirectory;
using Xunit;

namespace Security.Tests
{
    public class P034ActiveDirectoryTests
    {
        [Fact]
        public void DistinguishedName_ReadsLeafParentDomainAndCombines()
        {
            var dn = new DistinguishedName(@"CN=Smith\, John,OU=Sales,DC=corp,DC=example");

            Assert.Equal(4, dn.ElementsCount);
            Assert.Equal(@"CN=Smith\, John", dn.Name);
            Assert.Equal("Smith, John", dn.Value);
            Assert.Equal(@"CN=Smith\, John", dn.Name);
            Assert.Equal("OU=Sales,DC=corp,DC=example", dn.Parent.FullName);
            Assert.Null(new DistinguishedName("DC=example").Parent);
            Assert.Equal("corp.example", DistinguishedName.GetDomainFqdnName(dn.FullName));
            Assert.Equal("CN=Bob,OU=Sales,DC=corp,DC=example", DistinguishedName.Combine("OU=Sales,DC=corp,DC=example", "CN=Bob"));
        }

        [Fact]
        public void Tombstone_ReadsDeletedObjectNameAndId_AndLeavesLiveNamesAlone()
        {
            var id = Guid.NewGuid();
            string deleted = @"CN=Bob\0ADEL:" + id + ",CN=Deleted Objects,DC=corp,DC=example";

            Assert.True(Tombstone.IsInTombstone(deleted));
            Assert.Equal(id, Tombstone.ObjectIdFromDistinguishedName(deleted));
            Assert.Equal("CN=Bob", Tombstone.ObjectNameFromDistinguishedName(deleted));
            Assert.False(Tombstone.IsInTombstone("CN=Bob,OU=Sales,DC=corp,DC=example"));
            Assert.Throws<ArgumentException>(() => Tombstone.ObjectIdFromDistinguishedName("CN=Bob,DC=corp"));
        }
    }
}
