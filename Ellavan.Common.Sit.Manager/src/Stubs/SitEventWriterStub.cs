/*
 * Accepts every event write and discards it without writing to any event log. Each method ignores
 * its arguments and returns true, so callers that check the result always see the write as
 * successful.
 */
using Ellavan.Common.Sit.Status.EventViewer;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    public class SitEventWriterStub : ISitEventWriter
    {
        public bool AddCommonError( string message )
        {
            return true;
        }

        public bool AddCommonWarning( string message )
        {
            return true;
        }

        public bool AddContainerError( string cName, string message )
        {
            return true;
        }

        public bool AddContainerWarning( string cName, string message )
        {
            return true;
        }

        public bool AddItemError( string iName, string cName, string message )
        {
            return true;
        }

        public bool AddItemWarning( string iName, string cName, string message )
        {
            return true;
        }
    }
}
