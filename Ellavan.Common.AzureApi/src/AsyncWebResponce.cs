using System;
using System.Net;

namespace Ellavan.Common.AzureApi
{
    /// <summary>
    /// The class for working asynchronous with responce`s stream.
    /// </summary>
    public class AsyncWebResponce
    {
        private readonly IAsyncResult _asyncResult;

        private readonly WebRequest _webRequest;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncWebResponce"/> class.
        /// </summary>
        /// <param name="webRequest">The <see cref="WebRequest"/>.</param>
        public AsyncWebResponce(WebRequest webRequest)
        {
            // The request is started here, in the constructor, so it is already in flight before
            // EndGetResponce is called.
            _asyncResult = webRequest.BeginGetResponse(null, null);

            //save web request
            _webRequest = webRequest;
        }

        /// <summary>
        /// Ends the get responce.
        /// </summary>
        /// <returns>
        /// Responce from the Internet resource.
        /// </returns>
        public WebResponse EndGetResponce()
        {
            // Blocks until the response started in the constructor arrives; errors from the
            // request surface here, not in the constructor.
            return _webRequest.EndGetResponse(_asyncResult);
        }
    }
}
