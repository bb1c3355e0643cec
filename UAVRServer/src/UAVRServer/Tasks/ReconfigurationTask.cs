/*
 * Applies one server configuration to a fixed set of configurable items, calling
 * PerformReconfiguration on each in the given order. Success reports Running. The first exception
 * stops the loop, leaving the later items unconfigured, and is logged before Failed is returned.
 */
using System;
using Ellavan.UAVR.ServerLib.Configuration;
using TaskLib;
using UAVR;
using static UAVR.TraceService;
using UAVRServer.ManagedObjectManagement;

namespace UavrServer.Tasks
{
    public class ReconfigurationTask : BaseTask
    {
        /// <summary>
        /// Stored as passed, not copied; when no items are given the array is empty, and Execute
        /// does nothing but report Running.
        /// </summary>
        private readonly IConfigurableItem[] _configurableItems;
        private readonly UavrServerConfiguration _config;

        public ReconfigurationTask(UavrServerConfiguration config, params IConfigurableItem[] configurableItems) : base("Reconfigure managed objects", TaskType.Configuration)
        {
            _config = config;
            _configurableItems = configurableItems;
        }

        public override TaskExecutionStatusEnum Execute()
        {
            try
            {
                foreach(var t in _configurableItems)
                    t.PerformReconfiguration(_config);
                return TaskExecutionStatusEnum.Running;
            }
            catch(Exception ex)
            {
                ConfigurationLogger.Error(string.Format("An error occurred during {0} execution", this), ex);
                return TaskExecutionStatusEnum.Failed;
            }
        }
    }
}
