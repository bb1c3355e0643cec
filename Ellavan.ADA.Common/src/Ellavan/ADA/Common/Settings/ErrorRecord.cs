/*
 * Serializable holder of an error text, the int iWasReported and a DateTime, all public fields set
 * by the constructor. The constructor's parameter order (reported, time, text) differs from the
 * field order.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
    [Serializable]
    public class ErrorRecord
    {
        public string sErrorText;
        public int iWasReported;
        public DateTime dtWhen;

        public ErrorRecord(int _iWasReported, DateTime _dtWhen, string _sErrorText)
        {
            sErrorText = _sErrorText;
            iWasReported = _iWasReported;
            dtWhen = _dtWhen;
        }
    }
}
