using System;

namespace Ellavan.ADA.Common.Settings
{
    /// <summary>
    /// One collected error, with its report flag and the time it was recorded.
    /// </summary>
    [Serializable]
    public class EllaVanErrorRealTime
    {
        public int iWasReported;
        public DateTime dtWhen;
        public EllaVanError ellavanError;

        public EllaVanErrorRealTime(int _iWasReported, DateTime _dtWhen, EllaVanError _err)
        {
            this.iWasReported = _iWasReported;
            this.dtWhen = _dtWhen;
            this.ellavanError = _err;
        }

        /// <summary>
        /// Builds the EllaVanError from its parts and sets the same three fields as the other
        /// constructor.
        /// </summary>
        public EllaVanErrorRealTime(int _iWasReported, DateTime _dtWhen, ErrorTypes type, string message, string location)
        {
            this.iWasReported = _iWasReported;
            this.dtWhen = _dtWhen;
            this.ellavanError = new EllaVanError(type, message, location);
        }
    }
}
