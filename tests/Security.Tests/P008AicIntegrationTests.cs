using System;
using System.IO;
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common.Snapshot;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 008 Ellavan.ADA.AicIntegration: the group-membership snapshot kept for the access information
    /// center is committed only when it differs from the last one; that rests on the repository
    /// finding the snapshots it names and on the status saved beside them.
    /// </summary>
    public class P008AicIntegrationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "P008-" + Guid.NewGuid().ToString("N"));
        private static readonly DateTime First = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Second = new DateTime(2026, 12, 2, 10, 0, 0, DateTimeKind.Utc);

        public P008AicIntegrationTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        [Fact]
        public void Repository_LatestIsTheNewestSnapshotItNamed()
        {
            var manager = new AicSnapshotRepositoryManager(dir);
            Assert.Null(manager.GetLatest());

            string second = manager.GetNew(Second);
            File.WriteAllText(manager.GetNew(First), "a");
            File.WriteAllText(second, "b");

            SnapshotInformation latest = new AicSnapshotRepositoryManager(dir).GetLatest();
            Assert.Equal(second, latest.Name);
            Assert.Equal(Second, latest.TimeOfSnapshot);
        }

        [Fact]
        public void DirtyValidator_CleanOnlyForTheSavedHashOnceASnapshotExists()
        {
            var manager = new AicSnapshotRepositoryManager(dir);
            var validator = new AicDirtySnapshotValidator(manager);
            Assert.True(validator.IsDirty(42));

            validator.Update(First, 42);
            Assert.True(validator.IsDirty(42));

            File.WriteAllText(manager.GetNew(First), "a");
            Assert.False(validator.IsDirty(42));
            Assert.True(validator.IsDirty(43));
            Assert.False(validator.IsDirty(new SnapshotInformation { Name = "x", TimeOfSnapshot = First }));
            Assert.True(validator.IsDirty(new SnapshotInformation { Name = "x", TimeOfSnapshot = Second }));
        }
    }
}
