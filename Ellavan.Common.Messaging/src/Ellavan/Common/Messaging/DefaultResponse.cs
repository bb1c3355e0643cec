/*
 * Standard Response implementation that fills the reply root built by Response with a result node
 * carrying an error code and message. The success overloads add a node with code 0 and an empty
 * message, and the data overload appends the payload after it when there is one. The error
 * overload adds the given code and message instead.
 */
using System.Diagnostics;
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    public class DefaultResponse : Response
    {
        #region Public methods

        private static IACNode CreateResultErrorNode( int errorCode, string message )
        {
            IACNode node = ACNodeFactory.CreateNode( Resources.Common.Messaging.DefaultResponse.ErrorNodeName );
            node.SetAttribute( Resources.Common.Messaging.DefaultResponse.ResultErrorCodeAttrName, errorCode );
            node.SetAttribute( Resources.Common.Messaging.DefaultResponse.ResultMessageAttrName, message );

            return node;
        }

        public static Response Create()
        {
            return new DefaultResponse();
        }

        #endregion Public methods

        #region Protected methods

        protected override void GetResponse(IACNode node, DataResponse response)
        {
            // The success result node is added ahead of the payload.
            var okNode = CreateResultErrorNode(0, string.Empty);
            node.AddChild(okNode);
            // With no payload, the reply carries only the success node.
            if (response.Data != null)
            {
                Trace.TraceInformation(Resources.Common.Messaging.DefaultResponse.AddedDataTraceMessage, response.Data.Path );

                node.AddChild(response.Data);
            }
        }

        protected override void GetResponse(IACNode node)
        {
            var okNode = CreateResultErrorNode(0, string.Empty);
            node.AddChild(okNode);
        }

        protected override void GetResponse(IACNode node, int errorCode, string message)
        {
            var errorNode = CreateResultErrorNode(errorCode, message);
            node.AddChild(errorNode);

        }
        #endregion Protected methods
    }
}
