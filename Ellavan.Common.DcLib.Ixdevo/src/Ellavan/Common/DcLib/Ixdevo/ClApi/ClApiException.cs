/*
 * Exception carrying an int error code and its text. The text is also passed to the base
 * constructor, so Message and ErrorText return the same string.
 */
using System;

namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
    public class ClApiException : Exception
    {
        private readonly int errorCode;
        private readonly string errorText;

        public ClApiException(int code, string text) : base(text)
        {
            errorCode = code;
            errorText = text;
        }

        public int ErrorCode
        {
            get
            {
                ClApiException h = this;
                return h.errorCode;
            }
        }

        public string ErrorText
        {
            get
            {
                ClApiException h = this;
                return h.errorText;
            }
        }
    }
}
