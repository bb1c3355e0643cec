/*
 * Writes a handler's outcome onto a parent node: non-null data is appended as a child, a response
 * without data leaves the node unchanged, and a failure sets the exception code and message as
 * attributes.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using System.Diagnostics;

namespace Ellavan.ADA.PreflightAudit
{
    internal class PreflightAuditResponse : Response
    {
        protected override void GetResponse(IACNode parentNode, DataResponse response)
        {
            if (response != null && response.Data != null)
            {
                Trace.TraceInformation("NodeAdded: {0}", response.Data.Path);
                parentNode.AddChild(response.Data);
            }
        }

        protected override void GetResponse(IACNode parentNode)
        {
        }

        protected override void GetResponse(IACNode parentNode, int code, string message)
        {
            // The code and message go on the parent node itself rather than on a new child.
            parentNode.SetAttribute(Protocol.ExceptionCode, code);
            parentNode.SetAttribute(Protocol.ExceptionInfo, message);
        }
    }
}
