/*
 * Wraps a file data set writer so that each call, whether appending, flushing, positioning,
 * closing or reading AutoFlush, runs against it while holding the given lock policy, taken either
 * through AutoLock or through Utils.ExecuteWithLock. Dispose releases the wrapped writer under
 * that lock and then drops the policy reference.
 */
using Common.Logging;

using Ellavan.Spa.Common.Data;

using System;
using System.Xml.Serialization;

namespace Ellavan.Spa.Common.Core
{
    public sealed class SynchronizedDataSetWriter<T> : IFileDataSetWriter<T>
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        private ILockPolicy m_lockPolicy;

        private readonly ResourceWrapper<IFileDataSetWriter<T>> m_writer;

        public SynchronizedDataSetWriter(
            IFileDataSetWriter<T> writer,
            ILockPolicy lockPolicy,
            bool ownsWriter)
        {
            this.m_lockPolicy = lockPolicy;

            // The ownsWriter flag goes into the resource wrapper, and it is this wrapper, not the
            // writer itself, that Dispose disposes.
            this.m_writer = WrappersHelper.CreateResourceWrapper(writer, ownsWriter);
        }

        private static readonly global::Common.Logging.ILog logger = global::Common.Logging.LogManager.GetCurrentClassLogger();

        #region IDataWriter implementation

        public void AppendRecord(T record)
        {
            logger.Debug("Locking");

            using (new AutoLock(this.m_lockPolicy))
            {
                logger.Debug("Locked");
                this.m_writer.Get().AppendRecord(record);
            }
        }

        public string GetFileName()
        {
            // Even reading the file name takes the lock, so it is ordered with appends, closes and
            // other calls that use the same policy.
            return Utils.ExecuteWithLock(this.m_lockPolicy, (Func<string>)(() => this.m_writer.Get().GetFileName()));
        }

        public string Close()
        {
            logger.Debug("Locking");
            // Close only forwards to the writer and returns its string; the wrapper stays
            // undisposed until Dispose is called.
            return Utils.ExecuteWithLock(this.m_lockPolicy, () => this.m_writer.Get().Close());
            }
            #endregion

            #region IFlushable implementation

            public void Flush()
        {
            using (new AutoLock(m_lockPolicy))
            {
                logger.Debug("Locked");
                m_writer.Get().Flush();
            }
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            logger.Debug("Locking");
            // The writer wrapper is disposed under the lock before the policy reference is dropped. After
            // that, calls that lock through the policy run with a null policy.
            Utils.ExecuteWithLock(this.m_lockPolicy, (Action)(() => this.m_writer.Dispose()));
            this.m_lockPolicy = null;
        }

        #endregion
        #region IStorePositionProvider<int> implementation

        public long GetPosition()
        {
            logger.Debug("Locking");
            // Position queries and moves each take the lock on their own, so a GetPosition
            // followed by a SetPosition is two separate locked steps, not one.
            return Utils.ExecuteWithLock(this.m_lockPolicy, (Func<long>)(() => this.m_writer.Get().GetPosition()));
        }

        public void SetPosition(long position)
        {
            logger.Debug("Locking");
            Utils.ExecuteWithLock(this.m_lockPolicy, (Action)(() => this.m_writer.Get().SetPosition(position)));
        }

        public void MoveToBegin()
        {
            logger.Debug("Locking");
            Utils.ExecuteWithLock(this.m_lockPolicy, (Action)(() => this.m_writer.Get().MoveToBegin()));
        }

        public void MoveToEnd()
        {
            logger.Debug("Locking");
            Utils.ExecuteWithLock(this.m_lockPolicy, (Action)(() => this.m_writer.Get().MoveToEnd()));
        }

            #endregion

            #region IAutoFlush implementation

        public bool AutoFlush
        {
            get
            {
                logger.Debug("Locking");
                return Utils.ExecuteWithLock(this.m_lockPolicy, (Func<bool>)(() => this.m_writer.Get().AutoFlush));
            }
            set
            {
                logger.Debug("Locking");
                // The setter is wrapped as Func<bool> because an assignment expression yields the
                // assigned value, which is then discarded.
                Utils.ExecuteWithLock(this.m_lockPolicy, (Func<bool>)(() => m_writer.Get().AutoFlush = value));
            }
        }

            #endregion
        }
    }
