using System;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.O365.CloudServices.TenantMetadata;
using Xunit;

namespace Security.Tests
{
    /// <summary>108 Ellavan.O365.CloudServices: the tenant metadata file the O365 collectors share.</summary>
    public class P108CloudServicesTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "p108-" + Guid.NewGuid().ToString("N"));

        public P108CloudServicesTests() => Directory.CreateDirectory(dir);

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        [Fact]
        public void Read_OldDomainMetadataFile_GivesItsTenant_AndRewritesItInTheNewForm()
        {
            var id = Guid.NewGuid();
            var file = Path.Combine(dir, TenantMetadataStorage.MetadataFileName);
            new SettingsFileStorage<DomainMetadataContainer>().Save(file, new DomainMetadataContainer { OrganizationalUnit = "contoso.onmicrosoft.com" });

            using (var storage = TenantMetadataStorage.Create(id, dir))
                Assert.Equal("contoso.onmicrosoft.com", storage.Read().OrganizationalUnit);

            Assert.True(new SettingsFileStorage<TenantMetadataContainer>().TryLoad(file, out var migrated));
            Assert.Equal("contoso.onmicrosoft.com", migrated.OrganizationalUnit);
            Assert.True(File.Exists(SettingsFileBackupStorage<TenantMetadataContainer>.CreateBackupFilePath(file)));
        }

        [Fact]
        public void Read_WithoutAFile_GivesAnEmptyContainer_AndWriteIsReadBack()
        {
            var id = Guid.NewGuid();
            using (var storage = TenantMetadataStorage.Create(id, dir))
            {
                Assert.Null(storage.Read().OrganizationalUnit);
                Assert.False(File.Exists(Path.Combine(dir, TenantMetadataStorage.MetadataFileName)));

                storage.Write(new TenantMetadataContainer { OrganizationalUnit = "fabrikam.onmicrosoft.com" });
                Assert.Equal("fabrikam.onmicrosoft.com", TenantMetadataStorageHelper.CreateMetadataReader(id, dir).Read().OrganizationalUnit);
            }
        }
    }
}
