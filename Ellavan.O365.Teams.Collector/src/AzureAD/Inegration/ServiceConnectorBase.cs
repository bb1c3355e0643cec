/*
 * Wraps a service request processor that is opened on first use, reused and released by Dispose.
 * CreateRequest stamps each request with the plan and item IDs, and ProcessRequest sends it with
 * retry. The first response's GuidDataNode sets a session GUID, which later requests carry until
 * ClearSession or SetSession changes it. ProcessStatusAndErrors turns error, busy and cancelled
 * statuses into exceptions. The cookie helpers carry a paging cookie from each response into the
 * next request.
 */
using System;

using Ellavan.AuditCore;
using System.Threading;
using System.Security.Permissions;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    /// <summary>
    /// Base class for another service connectors.
    /// Provides common mechanism for working with service.
    /// <see cref="IDisposable"/>
    /// </summary>
    public class ServiceConnectorBase : IDisposable
    {
        /// <summary>
        /// Name of error request command type.
        /// </summary>
        protected const string ERROR_RECORDS_COMMAND_TYPE = "ServiceRecordRequest";

        /// <summary>
        /// Written into every request as PlanIdTnv by CreateRequest.
        /// </summary>
        private string _monitoringPlanID;
        private string _itemID;
        private string _serviceName;
        /// <summary>
        /// Null until the first ProcessRequest, and again after Dispose, so the next request after
        /// Dispose opens a new connection.
        /// </summary>
        private IRequestProcessor _servicePerformer;
        /// <summary>
        /// Null means no session yet: the next response defines one, and until then requests go out
        /// without a GuidDataNode.
        /// </summary>
        private Guid? _sessionId;
        protected CancellationToken cancellationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConnectorBase"/> class.
        /// </summary>
        /// <param name="monitoringPlanID">The monitoring plan ID.</param>
        /// <param name="itemID">The item ID.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public ServiceConnectorBase(string monitoringPlanID, string itemID, string serviceName, CancellationToken cancellationToken)
        {
            _monitoringPlanID = monitoringPlanID;
            _itemID = itemID;
            _serviceName = serviceName;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Get session iD for current connector
        /// </summary>
        /// <returns></returns>
        public Guid? GetSessionId()
        {
            return _sessionId;
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Releases the processor and nulls it, so a second Dispose call does nothing.
            if (_servicePerformer != null)
            {
                _servicePerformer.Dispose();
                _servicePerformer = null;
            }
        }

        #endregion

        #region Service Methods

        /// <summary>
        /// Checks the item duplicate.
        /// </summary>
        /// <returns></returns>
        public bool CheckItemDuplicate(out string message)
        {
            // Clearing the session first sends this check without a session GUID, so its response
            // sets a new session for the calls that follow.
            ClearSession();
            using (var request = CreateRequest("Maintenance", "CheckItemDuplicate"))
            using (var responce = ProcessRequest(request))
            {
                ProcessStatusAndErrors(request, responce);
                // The duplicate flag and its message are read from the response's GlobalError
                // child; ProcessStatusAndErrors has already thrown for error, busy and cancelled
                // statuses.
                using (var checkResultNode = responce.GetChildByName("GlobalError"))
                {
                    Logger.Info("GlobalError" + checkResultNode.ToStringPresentation(true));
                    var isItemDuplicated = checkResultNode.GetAttributeBool("IsItemDuplicated");
                    message = checkResultNode.GetAttributeString("Message");
                    return isItemDuplicated;
                }
            }
        }

        #endregion

        #region Service methods worknig

        /// <summary>
        /// Creates the service request.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="commandType">Type of the command.</param>
        /// <returns></returns>
        protected IACNode CreateRequest(string command, string commandType)
        {
            var request = ACNodeFactory.CreateNode(command, commandType);
            request.SetAttribute("PlanIdTnv", _monitoringPlanID);
            request.SetAttribute("ItemIdTnv", _itemID);
            return request;
        }

        /// <summary>
        /// Processes the work request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        protected IACNode ProcessRequest(IACNode request)
        {
            try
            {
                // The helper gets a predicate that accepts only an Hrx carrying this single error
                // code, the value 3 and a delay of 1000 ms; other exceptions are not matched by
                // the predicate.
                var retryHelper = new RetryHelper(
                    (ex) => {
                        var hrx = ex as Hrx;
                        return hrx != null && hrx.ErrorCode == -2147219963;
                    },
                    3,
                    (int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                return retryHelper.Execute(() =>
                {
                    // Opening the connection inside the retried delegate means a failed open is
                    // attempted again on the next try.
                    if (_servicePerformer == null)
                    {
                        Logger.Info("Opening service connection to " + _serviceName);
                        _servicePerformer = CServiceClient.OpenACService(_serviceName);
                    }

                    // The check for an existing GuidDataNode keeps a retried request from getting
                    // a second session node.
                    if (_sessionId != null && request.CheckChildByName("GuidDataNode") == null)
                    {
                        using (var child = ACNodeFactory.CreateNode("GuidDataNode"))
                        {
                            child.SetAttribute("GuidTnv", _sessionId.Value);
                            request.AddChild(child);
                        }
                    }



                    Logger.Info("Processing " + _serviceName + " request: " + request.GetName() + Environment.NewLine + request.ToStringPresentation(true));
                    IACNode result = _servicePerformer.ProcessRequest(request);
                    // Only the first response sets the session; later responses do not replace it.
                    if (_sessionId == null)
                    {
                        using (var child = result.GetChildByName("GuidDataNode"))
                        {
                            _sessionId = child.GetAttributeGuid("GuidTnv");
                            Logger.Info(String.Format("Using user session: {0} for {1} command", _sessionId, request.GetName()));
                        }
                    }
                    return result;
                }, cancellationToken);
            }
            catch (Hrx ex)
            {
                // Convert HResultExceptions to more useful exceptions
                var errInfo = new ErrorInfo();
                // An Hrx that escapes the retries becomes a ServiceException with its error code
                // and description, so a negative code makes it critical.
                errInfo.SetCode(ex.ErrorCode);
                errInfo.SetMessage(ex.GetDescription());
                throw new ServiceException(_serviceName, request.GetName(), errInfo);
            }
        }

        /// <summary>
        /// Check response status and raise error is status is <b>Error</b>.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response</param>
        /// <returns>true: status is successful. false: response doesn't contains status</returns>
        /// <exception cref="ServiceException"></exception>
        protected bool ProcessStatusAndErrors(IACNode request, IACNode response)
        {
            // Status decides the outcome: 1, 2 and 3 throw, and any other value returns false
            // without throwing, so callers rely on the absence of an exception.
            var status = response.GetAttributeInt32("Status");
            var commandName = request.GetName();

            Logger.Info(string.Format("Service: {0}, Command: {1}, Status: {2}", _serviceName, commandName, status));

            switch (status)
            {
                case 1:  //Error
                {
                    // If there is no GlobalError, or its ErrorCode is 0, a fallback with code -1
                    // is used, which makes the error critical.
                    ErrorInfo errInfo = GetErrorInfo(response);
                    if (errInfo == null)
                    {
                        errInfo = new ErrorInfo();
                        errInfo.SetCode(-1);
                        errInfo.SetMessage("Service error occurred");
                    }
                    throw new ServiceException(_serviceName, commandName, errInfo);
                }

                case 2:  //Busy
                    throw new ServiceBusyException(_serviceName, commandName);

                case 3:  //Cancelled
                    throw new OperationCanceledException();

                default:
                    return false;
            }
        }

        /// <summary>
        /// Clears the user session.
        /// </summary>
        protected void ClearSession()
        {
            SetSession(null);
        }

        /// <summary>
        /// A non-null value is attached to the next outgoing request; null makes the next response
        /// set a new session.
        /// </summary>
        protected void SetSession(Guid? sessionId)
        {
            _sessionId = sessionId;
        }

        /// <summary>
        /// A null cookie leaves any existing attribute on the request unchanged.
        /// </summary>
        protected void SetCookie(IACNode request, string cookieAttributeName, string cookie)
        {
            //do not set null values
            if (cookie != null)
                request.SetAttribute(cookieAttributeName, cookie);
        }

        protected void ProcessCookie(IACNode request, IACNode responseData, string cookieAttributeName, ref string cookie)
        {
            var cookieFromResponse = responseData.CheckAttribute("Cookie")?.GetString();

            // Example: current "A" and response "B" stores "B" in the request; if the response has
            // no cookie, the ref value becomes null, but the request keeps "A" because SetCookie
            // skips null.
            if (cookieFromResponse != cookie)
            {
                Logger.Info("Cookie during request processing has changed. Saving new value for " + cookieAttributeName + " attribute");

                cookie = cookieFromResponse;
                SetCookie(request, cookieAttributeName, cookie);
            }
        }

        #endregion

        #region Errors processing during getting activity records

        /// <summary>
        /// Creates the service record from AuditCore node
        /// </summary>
        /// <param name="record">AuditCore ACNode object  to be transformed</param>
        /// <returns>Service record object</returns>
        protected ServiceRecord CreateServiceRecord(IACNode record)
        {
            // The record node is disposed once the object is built; Date is read as a Windows file
            // time and converted to UTC.
            using (record)
            return new ServiceRecord()
            {
                Message = record.GetAttributeString("Message"),
                StatusValue = (ServiceRecord.Status)record.GetAttributeInt32("Status"),
                Source = record.GetAttributeString("Source"),
                Registered = DateTime.FromFileTimeUtc(record.GetAttributeInt64("Date")),
                ErrorCode = record.GetAttributeString("ErrorCode")
            };
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns null when there is no GlobalError child or its ErrorCode is 0; otherwise it
        /// builds an ErrorInfo with -1 and an empty message as the read defaults.
        /// </summary>
        private ErrorInfo GetErrorInfo(IACNode response)
        {
            using (IACNode errorNode = response.CheckChildByName("GlobalError"))
            {
                if (errorNode == null)
                    return null;
                Logger.Info("GlobalError" + errorNode.ToStringPresentation(false));
                if (errorNode.GetAttributeInt32("ErrorCode") != 0)
                {
                    ErrorInfo errInfo = new ErrorInfo();
                    errInfo.SetCode(errorNode.GetAttributeInt32("ErrorCode", -1));
                    errInfo.SetMessage(errorNode.GetAttributeString("ErrorMessage", string.Empty));
                    return errInfo;
                }
            }
            return null;
        }
        #endregion
    }
}
