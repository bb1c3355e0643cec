/*
 * Delays opening a file data-set writer until it is first needed, and lets it be closed and opened
 * again. The factory's Create returns a LazyFileDataSetWriter holding an IFactory built from
 * CreateCore and Dispose. CreateCore reads the path at that moment, asks the subclass for the
 * concrete writer and wraps it in a SynchronizedDataSetWriter. LazyFileDataSetWriter keeps at most
 * one writer, guarded by its own monitor lock. Most members create that writer when it is absent,
 * while Close detaches it, closes it and passes it to the factory's Delete, so a later call builds
 * a new writer from a freshly read path.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    public abstract class LazyFileDataSetWriterFactory<T> : ICreationPolicy<IFileDataSetWriter<T>>
    {
        /// <summary>
        /// Subclasses open the concrete writer for the path that pathGetter returned for this
        /// creation.
        /// </summary>
        protected abstract IFileDataSetWriter<T> CreateDataSetCore(string path);

        public IFileDataSetWriter<T> Create()
        {
            // Nothing is opened here: each returned writer gets its own factory and opens its file
            // on first use.
            var result = new LazyFileDataSetWriter<T>(CreateFactory());
            return result;
        }

        private readonly Func<string> pathGetter;

        protected LazyFileDataSetWriterFactory(Func<string> pathGetter)
        {
            if (pathGetter == null) throw new ArgumentNullException(nameof(pathGetter));

            this.pathGetter = pathGetter;
        }

        private IFileDataSetWriter<T> CreateCore()
        {
            IFileDataSetWriter<T> result = CreateSynchronized();
            return result;
        }

        private static void Dispose(IFileDataSetWriter<T> writer)
        {
            writer.Dispose();
        }

        private IFactory<IFileDataSetWriter<T>> CreateFactory()
        {
            var result = CreationPolicyFactory.Create<IFileDataSetWriter<T>>(CreateCore, Dispose);
            return result;
        }

        private IFileDataSetWriter<T> CreateSynchronized()
        {
            IFileDataSetWriter<T> result = null;
            string path = pathGetter();
            // The wrapper holds the new file writer until the synchronized writer has been built
            // around it.
            using (var fileWriterResource = WrappersHelper.CreateResourceWrapper(CreateDataSetCore(path), true))
            {
                var synchronizedWriter = new SynchronizedDataSetWriter<T>(fileWriterResource.Get(), new MonitorResourceLock(), true);
                fileWriterResource.Detach(); // ownership of resource was transferred
                result = synchronizedWriter;
            }

            return result;
        }
    }


    public sealed class LazyFileDataSetWriter<T> : IFileDataSetWriter<T>
    {
        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null before first use and again after Close, and read or written only under lockPolicy.
        /// </summary>
        IFileDataSetWriter<T> writer;
        private readonly IFactory<IFileDataSetWriter<T>> factory;
        private readonly ILockPolicy lockPolicy = new MonitorResourceLock();

        public LazyFileDataSetWriter(
            IFactory<IFileDataSetWriter<T>> factory
            )
        {
            this.factory = factory;
        }

        public void AppendRecord(T record)
        {
            // The lock covers fetching or creating the writer and the append itself, so a
            // concurrent Close cannot detach the writer in between.
            lockPolicy.ExecuteWithLock(() =>
            {
                IDataSetWriter<T> dataSet = CreateWriterIfItDoesNotExists();
                dataSet.AppendRecord(record);
                return true;
            });
        }

        public void Flush()
        {
            // Only fetching or creating the writer runs under the lock, and Flush itself runs
            // after the lock is released. After Close, this call opens a new writer.
            GetDataSet().Flush();
        }

        public string GetFileName()
        {
            // Unlike the other members, this does not create a writer, so it returns null when
            // none is open.
            var result = lockPolicy.ExecuteWithLock(GetFileNameCore);
            return result;
        }

        public long GetPosition()
        {
            var result = GetDataSet().GetPosition();
            return result;
        }

        public void SetPosition(long position)
        {
            GetDataSet().SetPosition(position);
        }

        public void MoveToBegin()
        {
            GetDataSet().MoveToBegin();
        }

        public void MoveToEnd()
        {
            GetDataSet().MoveToEnd();
        }

        public bool AutoFlush
        {
            // Reading the property also creates the writer if none exists.
            get { return GetDataSet().AutoFlush; }
            set { GetDataSet().AutoFlush = value; }
        }

        public string Close()
        {
            // Detaching under the lock means only one caller gets the writer. Closing and deleting
            // happen outside the lock, and with no writer open the result is null and nothing is
            // deleted.
            var writer = lockPolicy.ExecuteWithLock(DetachWriter);
            var result = writer?.Close();
            if (writer != null)
                factory.Delete(writer);
            return result;
        }

        private INavigableDataSetWriter<T, long> GetDataSet()
        {
            var result = lockPolicy.ExecuteWithLock(CreateWriterIfItDoesNotExists);
            return result;
        }

        private INavigableDataSetWriter<T, long> CreateWriterIfItDoesNotExists()
        {
            if (writer == null)
            {
                log.Debug("creating new file writer");
                writer = factory.Create();
            }
            return writer;
        }

        private IFileDataSetWriter<T> DetachWriter()
        {
            log.Debug("detaching file writer");
            var result = writer;
            writer = null;
            return result;
        }

        public void Dispose()
        {
            // Dispose is Close with the returned file name discarded, so a second Dispose finds no
            // writer and does nothing.
            var fileName = Close();
        }

        private string GetFileNameCore()
        {
            IFileDataSetWriter<T> currentWriter = writer;
            if (currentWriter == null)
                return null;
            return currentWriter.GetFileName();
        }
    }
}
