/*
 * Wraps another ISnapshotReader and lets callers attach hooks around each call. A Before action
 * runs first, then an optional After function receives the wrapped reader's result and may replace
 * it. The hooks are mutable properties, so they can be set or cleared at any time after
 * construction. All start unset, and with none set every call passes straight through. Dispose
 * runs BeforeDispose, disposes the wrapped reader, then runs AfterDispose.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Decorator that wraps <see cref="ISnapshotReader"/> and adds possibility for subscribe before and after invocation.
    /// </summary>
    internal class SnapshotReaderDecorator : ISnapshotReader
    {
        #region Constructors/Destructors

        public SnapshotReaderDecorator(ISnapshotReader snapshotReader)
        {
            _snapshotReader = Ellavan.Common.Sit.Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
        }

        #endregion



        #region Properties/Indexers/Events

        public Action GetSnapshotReaderBefore
        {
            get
            {
                return _getSnapshotReaderBefore;
            }
            set
            {
                _getSnapshotReaderBefore = value;
            }
        }

        public Func<ICommonSnapshotReader, ICommonSnapshotReader> GetSnapshotReaderAfter
        {
            get
            {
                return _getSnapshotReaderAfter;
            }
            set
            {
                _getSnapshotReaderAfter = value;
            }
        }

        #endregion



        #region Methods/Operators
        #region Interface implementation: ISnapshotReader
        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            GetSnapshotReaderBefore?.Invoke();
            ICommonSnapshotReader afterResult = null;
            if (GetSnapshotReaderAfter != null)
            {
                // The wrapped reader is called here only to feed the hook. If the hook returns
                // null, the fallback below calls the wrapped reader a second time and returns that
                // new reader.
                afterResult = GetSnapshotReaderAfter(_snapshotReader.GetCommonSnapshotReader());
            }

            return afterResult ?? _snapshotReader.GetCommonSnapshotReader();
        }

        public Action<int> GetSiteCollectionSnapshotReaderBefore
        {
            get
            {
                return _getSiteCollectionSnapshotReaderBefore;
            }
            set
            {
                _getSiteCollectionSnapshotReaderBefore = value;
            }
        }

        public Func<int, ISiteCollectionSnapshotReader, ISiteCollectionSnapshotReader> GetSiteCollectionSnapshotReaderAfter
        {
            get
            {
                return _getSiteCollectionSnapshotReaderAfter;
            }
            set
            {
                _getSiteCollectionSnapshotReaderAfter = value;
            }
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            GetSiteCollectionSnapshotReaderBefore?.Invoke(siteCollectionId);

            ISiteCollectionSnapshotReader afterResult = null;

            if (GetSiteCollectionSnapshotReaderAfter != null)
            {
                // Works like GetCommonSnapshotReader, with the site collection id passed to both
                // hooks. For id 5, the Before action gets 5, and the After function gets 5
                // together with the reader for 5.
                afterResult = GetSiteCollectionSnapshotReaderAfter(siteCollectionId, _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId));
            }

            return afterResult ?? _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
        }

        /// <summary>
        /// Runs before the wrapped reader is disposed; when unset, nothing extra runs.
        /// </summary>
        public Action BeforeDispose
        {
            get
            {
                return _beforeDispose;
            }
            set
            {
                _beforeDispose = value;
            }
        }

        public Action AfterDispose
        {
            get
            {
                return _afterDispose;
            }
            set
            {
                _afterDispose = value;
            }
        }

        public void Dispose()
        {
            BeforeDispose?.Invoke();
            // If disposing the wrapped reader throws, AfterDispose is not invoked.
            _snapshotReader.Dispose();
            AfterDispose?.Invoke();
        }
        #endregion
        #endregion



        #region Fields/Constants

        /// <summary>
        /// Set once in the constructor, which rejects null.
        /// </summary>
        private readonly ISnapshotReader _snapshotReader;

        private Action _getSnapshotReaderBefore;
        private Func<ICommonSnapshotReader, ICommonSnapshotReader> _getSnapshotReaderAfter;

        private Action<int> _getSiteCollectionSnapshotReaderBefore;
        private Func<int, ISiteCollectionSnapshotReader, ISiteCollectionSnapshotReader> _getSiteCollectionSnapshotReaderAfter;

        private Action _beforeDispose;
        private Action _afterDispose;

        #endregion
    }
}
