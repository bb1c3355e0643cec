/*
 * Carries the error code and message that the service reads from a response's api/error element
 * when the code is not zero; the message is also passed to the base Exception.
 */
namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
    using System;

    using Ellavan.Common.DcLib.Utils;

    public class RestApiException : Exception
    {
        private readonly int _code;
        private readonly string _messsage;

        public RestApiException(int code, string message) : base(message)
        {
            this._code = code;
            this._messsage = message;
        }

        public int ErrorCode
        {
            get { return this._code; }
        }

        public string ErrorMessage
        {
            get { return this._messsage; }
        }
    }
}
