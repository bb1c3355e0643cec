// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// A failure of the core carried as its HRESULT code (030 AuditCoreExceptionAnalyzer, 141, 157,
    /// 158 read ErrorCode to tell one failure from another).
    /// </summary>
    public class Hrx : Exception
    {
        public Hrx(int errorCode)
            : base(string.Format("AuditCore error 0x{0:X8}", errorCode))
        {
            HResult = errorCode;
        }

        public int ErrorCode
        {
            get { return HResult; }
        }

        /// <summary>
        /// The status a native call returned (095 wrappers): a failure code (high bit set) is
        /// thrown, a success code comes back so that callers can read it.
        /// </summary>
        public static explicit operator Hrx(int errorCode)
        {
            var hrx = new Hrx(errorCode);
            if (errorCode < 0)
                throw hrx;
            return hrx;
        }

        public int GetErrorCode()
        {
            return ErrorCode;
        }

        /// <summary>The failure's text (128 EmailSender reports it as the send result's message).</summary>
        public string GetDescription()
        {
            return Message;
        }
    }
}
