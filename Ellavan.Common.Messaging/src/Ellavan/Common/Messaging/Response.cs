/*
 * Builds reply trees for a session. Each internal Build method creates a root holding a session
 * node with the session Guid. It then lets a subclass add content through one of three GetResponse
 * overloads, and finally stamps a status attribute. The codes are 0 for data, 1 for error, 2 for a
 * status reply and 3 for close; the empty reply sets no code.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    public abstract class Response 
    {
        #region Private methods

        private static void SetResponseCode(IACNode node, int responseCode)
        {
            node.SetAttribute(Resources.Common.Messaging.ResponseStatusAttribute, responseCode);
        }

        private static IACNode CreateResponseRoot()
        {
            IACNode node = ACNodeFactory.CreateNode( Resources.Common.Messaging.Response.ResponseArrayElementName);
            return node;
        }

        private static IACNode CreateSessionNode( Guid id )
        {
            IACNode node = ACNodeFactory.CreateNode(Resources.Common.Messaging.TransportMessageDispatcher.SessionNodeName);

            node.SetAttribute(Resources.Common.Messaging.Gzip.SessionGuidNode, id);

            return node;
        }

        /// <summary>
        /// Every Build method starts here, so the session node is the first child added to each
        /// root.
        /// </summary>
        private static IACNode AppendIdAsRoot( Guid id )
        {
            var responseNode = CreateResponseRoot();

            responseNode.AddChild( CreateSessionNode( id ) );

            return responseNode;
        }

        #endregion Private methods

        #region Protected methods

        protected abstract void GetResponse( IACNode node, DataResponse response );
        protected abstract void GetResponse( IACNode node );
        protected abstract void GetResponse( IACNode node, int errorCode, string message );



        #endregion Protected methods

        #region Internal methods

        internal IACNode BuildResponse( Guid id, DataResponse response )
        {
            IACNode node = AppendIdAsRoot( id );

            GetResponse(node, response);

            SetResponseCode(node, 0 );

            return node;
        }

        /// <summary>
        /// Unlike the other builders, this one sets no status attribute.
        /// </summary>
        internal IACNode BuildEmptyResponse( Guid id )
        {
            IACNode node = AppendIdAsRoot( id );

            GetResponse(node);

            return node;
        }

        internal IACNode BuildErrorResponse( Guid id, int errorCode, string message )
        {
            IACNode node = AppendIdAsRoot( id );

            GetResponse(node, errorCode, message);

            SetResponseCode(node, 1);

            return node;
        }
        
        /// <summary>
        /// Builds the same body as the empty reply but marks it with code 2; the dispatcher sends
        /// it when no result arrived within the command timeout.
        /// </summary>
        internal IACNode BuildStatusResponse( Guid id )
        {
            IACNode node = AppendIdAsRoot( id );

            GetResponse(node);

            SetResponseCode(node, 2);

            return node;
        }

        /// <summary>
        /// The close reply calls no GetResponse overload, so a subclass cannot add content to it;
        /// it carries only the session node and code 3.
        /// </summary>
        internal IACNode BuildCloseResponse( Guid id )
        {
            IACNode node = AppendIdAsRoot( id );

            SetResponseCode( node, 3 );

            return node;
        }

        #endregion Internal methods
    
       
    }
}
