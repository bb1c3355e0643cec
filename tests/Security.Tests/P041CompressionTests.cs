using System;
using System.IO;
using System.Linq;
using Ellavan.Common.Compression;
using Xunit;

namespace Security.Tests
{
    // Zip, gzip and deflate all go through the native zLibArchiver.dll, which does not exist here:
    // only the managed steps of those jobs are tested.
    public class P041CompressionTests
    {
        [Fact]
        public void Copy_MovesEveryByteInBufferSizedChunks()
        {
            var data = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();
            var target = new MemoryStream();
            ZipStreamUtils.Copy(new MemoryStream(data), target, new byte[4096]);
            Assert.Equal(data, target.ToArray());
        }

        [Fact]
        public void CleanEntryName_GivesRelativeForwardSlashNames()
        {
            Assert.Equal("dir/sub/a.txt", ZipArchiveEntry.CleanEntryName(@"\dir\sub\a.txt"));
            Assert.Throws<ArgumentException>(() => ZipArchiveEntry.CleanEntryName(""));
        }

        [Fact]
        public void AggregateException_ListsEveryInnerMessageUnderTheResourceText()
        {
            var message = new Ellavan.Common.Compression.AggregateException(new[] { new IOException("close entry"), new IOException("close zip") }).Message;
            Assert.StartsWith("One or more exceptions have occured.", message);
            Assert.Contains("(0): close entry", message);
            Assert.Contains("(1): close zip", message);
        }
    }
}
