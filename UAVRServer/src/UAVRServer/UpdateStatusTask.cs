/*
 * Runs one state refresh of the managed object collection with the argument false. Any exception
 * is logged rather than thrown, so Execute reports Complete whether or not the refresh succeeded.
 */
using System;
using TaskLib;
using static UAVR.TraceService;
using UavrServer.ManagedObjectManagement;

namespace UAVRServer
{
    internal class UpdateStatusTask : ITask
    {
        private readonly ManagedObjectCollection myManagedObjects;

        public UpdateStatusTask(ManagedObjectCollection managedObjects)
        {
            myManagedObjects = managedObjects;
        }

        public TaskExecutionStatusEnum Execute()
        {
            try
            {
                myManagedObjects.UpdateManagedObjectsState(false);
            }
            catch (Exception e)
            {
                CommonLogger.Error("Error while executing Update status task.", e);
            }

            return TaskExecutionStatusEnum.Complete;

        }
    }
}
