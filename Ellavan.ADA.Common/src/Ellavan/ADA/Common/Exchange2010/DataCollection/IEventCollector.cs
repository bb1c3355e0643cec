/*
 * Runs event collection in one parameterless call that returns no result.
 */
using System.Management.Automation;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;

namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    public interface IEventCollector
    {
        void CollectEvents();
    }
}
