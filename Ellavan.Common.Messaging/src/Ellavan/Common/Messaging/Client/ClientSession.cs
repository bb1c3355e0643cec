/*
 * Turns a ServiceRequest into an ACNode, sends it through the IRequestProcessor and converts the
 * reply node into a ServiceResponse. The session id starts empty and is taken from the first
 * response that carries a session child. From then on, addSessionIdentifier attaches that id to
 * every later request node, including the CANCEL node. Cancel therefore only works after at least
 * one SendRequest has returned an id.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging.Client
{
    public class ClientSession
    {
        readonly IRequestProcessor m_processor;
        /// <summary>
        /// Stays Guid.Empty until a response carries the session child; only SendRequest assigns
        /// it.
        /// </summary>
        Guid sessionId;

        public ClientSession(IRequestProcessor processor)
        {
            m_processor = processor;
        }

        /// <summary>
        /// Throws OperationException while no session id is known. Otherwise it sends a CANCEL node
        /// carrying the id and ignores the reply.
        /// </summary>
        public void Cancel()
        {
            if (sessionId == Guid.Empty)
            {
                throw new OperationException();
            }

            var cancelRequestNode = ACNodeFactory.CreateNode(@"CANCEL");

            addSessionIdentifier(cancelRequestNode);

            m_processor.ProcessRequest(cancelRequestNode);
        }

        public ServiceResponse SendRequest(ServiceRequest request)
        {
            var requestNode = ACNodeFactory.CreateNode(request.Command.Name);

            // Matching is on the exact runtime type, so values of other types (such as short or
            // uint) are skipped silently. A null Value throws NullReferenceException at GetType.
            foreach (var parameter in request.Command.Parameters)
            {
                var type = parameter.Value.GetType();

                if (type == typeof(int))
                {
                    requestNode.SetAttribute(parameter.Name, (int)parameter.Value);
                }
                else if (type == typeof(Int64))
                {
                    requestNode.SetAttribute(parameter.Name, (Int64)parameter.Value);
                }
                else if (type == typeof(string))
                {
                    requestNode.SetAttribute(parameter.Name, (string)parameter.Value);
                }
                else if (type == typeof(Guid))
                {
                    requestNode.SetAttribute(parameter.Name, (Guid)parameter.Value);
                }
                else if (type == typeof(bool))
                {
                    requestNode.SetAttribute(parameter.Name, (bool)parameter.Value);
                }
            }

            addSessionIdentifier(requestNode);

            // Zero or negative timeouts add no attribute. The cast truncates, so 2.5 s becomes
            // 2500 and 0.9 ms becomes 0.
            if (request.Command.CommandTimeout.TotalMilliseconds > 0)
            {
                requestNode.SetAttribute("<Command/timeout>", (int)request.Command.CommandTimeout.TotalMilliseconds);
            }

            var response = m_processor.ProcessRequest(requestNode);

            // Only the first id received is kept; later responses never overwrite it.
            if (sessionId == Guid.Empty)
            {
                if (response.ChildrenDict.TryGetValue(StringResources.GetString(-489069899), out var registerNode))
                {
                    sessionId = registerNode.GetAttributeGuid(StringResources.GetString(-489069909));
                }
            }

            var state = response.GetAttributeInt32(@"State");
            // A state of 1 with an error child throws, using the child's message and code. A state
            // of 1 without an error child falls through and returns a response with that state.
            if (state == 1 && response.ChildrenDict.TryGetValue(StringResources.GetString(-489069872), out var errorNode))
            {
                var errorCode = errorNode.GetAttributeInt32(StringResources.GetString(-489069888));
                throw new ServiceException(errorNode.GetAttributeString(StringResources.GetString(-489069840)), errorCode);
            }

            var serviceResponse = new ServiceResponse();
            // The raw integer is cast to the enum without a range check.
            serviceResponse.SetState((ServiceResponseState)state);

            if (state == 0)
            {
                ACNodeFactory.CreateNode(@"CONTENT");

                // The body is the first child that is neither the session child nor the error
                // child, compared ignoring case. Which child comes first follows the dictionary's
                // enumeration order. No other state gets a body.
                foreach (var content in response.ChildrenDict.Values)
                {
                    string name = content.Name;
                    if (!name.Equals(StringResources.GetString(-489069899), StringComparison.OrdinalIgnoreCase) && 
                        !name.Equals(StringResources.GetString(-489069872), StringComparison.OrdinalIgnoreCase))
                    {
                        serviceResponse.SetBody(content);
                        break;
                    }
                }
            }

            return serviceResponse;
        }

        /// <summary>
        /// Does nothing while the id is empty, so the first request of a session goes out without a
        /// session child.
        /// </summary>
        void addSessionIdentifier(IACNode requestNode)
        {
            if (sessionId != Guid.Empty)
            {
                var sessionNode = ACNodeFactory.CreateNode(StringResources.GetString(-489069899));
                sessionNode.SetAttribute(StringResources.GetString(-489069909), sessionId);

                requestNode.AddChild(sessionNode);
            }
        }
    }
}
