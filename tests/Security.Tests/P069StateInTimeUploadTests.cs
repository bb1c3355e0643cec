using System;
using Ellavan.Common.StateInTimeUpload;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// State-in-time upload (Ellavan.Common.StateInTimeUpload): whether a new snapshot is due.
    /// </summary>
    public class P069StateInTimeUploadTests
    {
        private static readonly DateTime Last = new DateTime(2024, 3, 1, 12, 0, 0);

        [Fact]
        public void SnapshotIsDueOnceTheIntervalLessFivePercentOfADayHasPassed()
        {
            // 72 minutes of tolerance: 6d 22h 50m after the last snapshot counts as 7 days.
            Assert.True(SitUploadHelper.NeedToUploadSession(Last.AddDays(7).AddMinutes(-70), Last, 7));
            Assert.False(SitUploadHelper.NeedToUploadSession(Last.AddDays(7).AddMinutes(-75), Last, 7));
        }

        [Fact]
        public void SnapshotIsNotDueWhenTheStoredOneIsNotOlder()
        {
            Assert.False(SitUploadHelper.NeedToUploadSession(Last, Last, 0));
        }
    }
}
