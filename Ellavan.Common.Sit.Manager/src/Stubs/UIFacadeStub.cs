/*
 * Stands in for the UI facade by holding each container's sessions state in an in-memory
 * dictionary and, on UpdateState, writing that dictionary as text through the tracer instead of
 * driving a UI. States are set, replaced or removed per container key, and
 * RemoveUnavailableContainers drops every key absent from a given set of available keys. The two
 * historical session handler properties store the delegates they are given, and
 * UnlockHistoricalSessions and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI;
using Ellavan.Common.Sit.UI.SessionsState;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    class UIFacadeStub : IUIFacade
    {
        private readonly ITracer _tracer;
        /// <summary>
        /// One entry per container key; setting a key again replaces its state instead of adding a
        /// second entry.
        /// </summary>
        private readonly IDictionary<ContainerKey, ContainerSessionsState> _containersState
            = new Dictionary<ContainerKey, ContainerSessionsState>();

        private Action<ContainerKey, DateTime, ICancellationToken> _onHistoricalSessionRemoveHandler;
        private Action<ContainerKey, DateTime, Action<ItemKey, DateTime, StatusLevel, Exception>, ICancellationToken> _onHistoricalSessionUploadHandler;

        #region ctor

        /// <summary>
        /// A null tracer is rejected here, so UpdateState can call the tracer without a null check.
        /// </summary>
        public UIFacadeStub(ITracer tracer)
            : this()
        {
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer");
            }

            _tracer = tracer;
        }

        private UIFacadeStub()
        {

        }

        #endregion

       
        public void SetContainerSessionsState(ContainerKey containerKey, ContainerSessionsState sessionsState)
        {
            // The indexer adds a missing key or overwrites an existing one, so no duplicate-key
            // exception can occur.
            _containersState[containerKey] = sessionsState;
        }

        public void RemoveContainerSessionsState(ContainerKey containerKey)
        {
            // Removing a key that is not held is a no-op.
            if (_containersState.ContainsKey(containerKey))
                _containersState.Remove(containerKey);
        }

        /// <summary>
        /// Example: with states for A, B and C and available keys {A, C}, only B is removed; an
        /// empty available set removes every state.
        /// </summary>
        public void RemoveUnavailableContainers(ICollection<ContainerKey> availableContainerKeys, ICancellationToken cancellationToken)
        {
            // Stale keys are collected into a list first, and the cancellation token can
            // stop the work between containers.
            var exceptionContainer = _containersState.Select(kv => kv.Key)
                                                           .Where(k => !availableContainerKeys.Contains(k))
                                                           .ToList()
                                                           .ToCancellableEnumerable(cancellationToken);

            // Removing entries while enumerating the dictionary itself would invalidate its
            // enumerator; walking the list copy avoids that.
            foreach (ContainerKey ck in exceptionContainer)
                RemoveContainerSessionsState(ck);
        }

        /// <summary>
        /// Logs the word UpdateState followed by the full ToString dump, at Info level.
        /// </summary>
        public void UpdateState()
            => _tracer.Info("UpdateState\n" + ToString());

        public void UnlockHistoricalSessions()
        {
        }

        /// <summary>
        /// The setter is public and the getter private, so callers can assign a handler but cannot
        /// read it back.
        /// </summary>
        public Action<ContainerKey, DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler
        {
            set { _onHistoricalSessionRemoveHandler = value; }
            private get { return _onHistoricalSessionRemoveHandler; }
        }

        public Action<ContainerKey, DateTime, Action<ItemKey, DateTime, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler
        {
            set { _onHistoricalSessionUploadHandler = value; }
            private get { return _onHistoricalSessionUploadHandler; }
        }

        /// <summary>
        /// Example: one entry with key K and state S gives the header line, the "_containersState
        /// =" line, then "K = S" and a final "]", each on its own line.
        /// </summary>
        public override string ToString()
        {
            KeyValuePair<ContainerKey, ContainerSessionsState> containerState;
            StringBuilder stringBuilder = new StringBuilder("STUB-SitManager.ISequencePoint.UI.UIFacade");
            stringBuilder.Append("\n    _containersState = \n");

            foreach (KeyValuePair<ContainerKey, ContainerSessionsState> containerState1 in _containersState)
            {
                containerState = containerState1;
                stringBuilder
                    .Append(containerState.Key)
                    .Append(" = ")
                    .Append(containerState.Value)
                    .Append("\n");
            }

            return stringBuilder
                .Append("]")
                .ToString();
        }

        public void Dispose() { }
    }
}
