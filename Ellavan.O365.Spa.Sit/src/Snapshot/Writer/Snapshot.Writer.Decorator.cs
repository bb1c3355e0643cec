/*
 * Wraps a snapshot writer with optional hook delegates that callers can set through properties at
 * any time. Each hook is read when its method runs. Before hooks run ahead of the wrapped call,
 * and After hooks may replace the wrapped writer's result. Dispose runs the DisposeBefore hook,
 * the wrapped writer's Dispose and the DisposeAfter hook as a group under one error message.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriterDecorator : ISnapshotWriter
    {
        #region Private Fields

        private readonly ISnapshotWriter m_snapshotWriter;

        /// <summary>
        /// Hook fields stay null until set, and every call site uses ?.Invoke, so an unset hook is
        /// skipped.
        /// </summary>
        private Action m_getCommonSnapshotWriterBefore;

        private Func<ICommonWriter, ICommonWriter> m_getCommonSnapshotWriterAfter;

        private Action<int> m_getSiteCollectionSnapshotWriterBefore;

        private Func<int, ISiteCollectionWriter, ISiteCollectionWriter> m_getSiteCollectionSnapshotWriterAfter;

        private Action m_disposeBefore;

        private Action m_disposeAfter;

        #endregion Private Fields

        #region Constructors and Destructors

        public SnapshotWriterDecorator(ISnapshotWriter snapshotWriter)
        {
            m_snapshotWriter = Throw.IfNullElseReturn(snapshotWriter, nameof(snapshotWriter));
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public Action GetCommonSnapshotWriterBefore { get => m_getCommonSnapshotWriterBefore; set => m_getCommonSnapshotWriterBefore = value; }

        public Func<ICommonWriter, ICommonWriter> GetCommonSnapshotWriterAfter { get => m_getCommonSnapshotWriterAfter; set => m_getCommonSnapshotWriterAfter = value; }

        public ICommonWriter GetCommonSnapshotWriter()
        {
            m_getCommonSnapshotWriterBefore?.Invoke();
            // With no After hook, the ?. operator skips evaluating the argument, so the wrapped
            // writer is called only in the fallback on the next line. When a hook is set and
            // returns null, the wrapped writer is called twice and the first result is discarded.
            var commonWriter = m_getCommonSnapshotWriterAfter?.Invoke(m_snapshotWriter.GetCommonSnapshotWriter());
            return commonWriter ?? m_snapshotWriter.GetCommonSnapshotWriter();   // execute the original method if the custom version returns null
        }

        public Action<int> GetSiteCollectionSnapshotWriterBefore { get => m_getSiteCollectionSnapshotWriterBefore; set => m_getSiteCollectionSnapshotWriterBefore = value; }

        public Func<int, ISiteCollectionWriter, ISiteCollectionWriter> GetSiteCollectionSnapshotWriterAfter { get => m_getSiteCollectionSnapshotWriterAfter; set => m_getSiteCollectionSnapshotWriterAfter = value; }


        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            m_getSiteCollectionSnapshotWriterBefore?.Invoke(siteCollectionId);
            // The wrapped writer is called once; a null from the After hook, or no hook, falls back
            // to that result.
            var siteCollectionWriter = m_snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId);
            return m_getSiteCollectionSnapshotWriterAfter?.Invoke(siteCollectionId, siteCollectionWriter)
                    ?? siteCollectionWriter;
        }

        public Action DisposeBefore { get => m_disposeBefore; set => m_disposeBefore = value; }

        public Action DisposeAfter { get => m_disposeAfter; set => m_disposeAfter = value; }


        public void Dispose()
        {
            // The three actions are passed in order: the before hook, then the wrapped writer's
            // Dispose, then the after hook.
            ExceptionHelper.ExecuteWithCollectAllException<Exception>(
                new Action[] { callDisposeBefore, callOriginalDispose, callCustomDispose },
                "Cannot dispose snapshot writer");
        }

        #endregion Public Methods and Operators

        #region Methods

        private void callDisposeBefore()
        {
            m_disposeBefore?.Invoke();
        }

        private void callOriginalDispose()
        {
            m_snapshotWriter.Dispose();
        }

        private void callCustomDispose()
        {
            m_disposeAfter?.Invoke();
        }

        #endregion Methods
    }
}
