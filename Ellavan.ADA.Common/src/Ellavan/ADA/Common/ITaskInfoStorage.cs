/*
 * Contract loading task info by domain name, by managed object ID, or all of it.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    public interface ITaskInfoStorage
    {
        CTaskInfo Load(string domainName);

        CTaskInfo Load(Guid managedObjectId);

        IList<CTaskInfo> Load();
    }
}
