/*
 * Builds a ManagedObject for a computer name. It restores that computer's collection from the
 * registry and passes it, together with services shared by every object this factory creates, into
 * the ManagedObject constructor.
 */
using System;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ManagedObjectManagement;
using Ellavan.UAVR.ServerLib;
using TaskLib;
using UAVR.ServerManagement;
using UavrServer.ManagedObjectManagement;
using UavrServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerIdentification;

namespace UAVRServer.ManagedObjectManagement
{
    internal class ManagedObjectFactory : IManagedObjectFactory
    {
        private readonly IComputerRegistry _computerRegistry;
        private readonly IDeferredTaskProcessor _deferredTaskProcessor;
        private readonly UAVR.Common.ILogger _debug;
        private readonly IComputerIdentityProvider _identityProvider;
        private readonly ILogWriter _logWriter;
        private readonly IAgentStatusByConfigResolver _agentStatusByConfigResolver;
        private readonly ILockPolicy _locker;

        /// <summary>
        /// Dependencies are stored once and handed unchanged to each created object. The logger
        /// serves both the factory's own debug line and as the logger of every created object.
        /// </summary>
        public ManagedObjectFactory(UAVR.Common.ILogger logger, IComputerRegistry computerRegistry,
                                    IDeferredTaskProcessor deferredTaskProcessor, IComputerIdentityProvider identityProvider,
                                    IAgentStatusByConfigResolver agentStatusByConfigResolver, ILockPolicy locker, ILogWriter logWriter)
        {
            _identityProvider = identityProvider;
            _debug = logger;
            _computerRegistry = computerRegistry;
            _deferredTaskProcessor = deferredTaskProcessor;
            _logWriter = logWriter;
            _agentStatusByConfigResolver = agentStatusByConfigResolver;
            _locker = locker;
        }

        public ManagedObject CreateManagedObject(string computerName, Action addComputerToMaui)
        {
            var computerCollection = new ComputerCollection(computerName, _computerRegistry);
            // Restore is called before the collection is handed over, so whatever it loads is in
            // place when the ManagedObject constructor runs.
            computerCollection.Restore();
            
            // addComputerToMaui is not invoked here; it is passed through unchanged to the managed
            // object, along with the shared lock policy and log writer.
            var managedObject = new ManagedObject(_debug, computerName, computerCollection, _deferredTaskProcessor, 
                _identityProvider, _agentStatusByConfigResolver, addComputerToMaui, _locker, _logWriter);                                    
            _debug.Debug("Managed object has been created - {0}", new object[] { computerName });
            return managedObject;
        }
    }
}
