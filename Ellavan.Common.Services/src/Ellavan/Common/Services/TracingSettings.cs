/*
 * Holds tracing options as plain mutable values with no validation: log size, file count, trace
 * level and reopen time. A new instance has zero for every number and Level set to Off, the first
 * RichTraceLevel member, so a Level that is never set means no tracing.
 */
namespace Ellavan.Common.Services
{
    public class TracingSettings
    {
        private int _logSize;
        private int _filesCount;
        private RichTraceLevel _level;
        private int _reopenTimeMsec;

        public int LogSize
        {
            get
            {
                return this._logSize;
            }
            set
            {
                this._logSize = value;
            }
        }

        public int FilesCount
        {
            get
            {
                return this._filesCount;
            }
            set
            {
                this._filesCount = value;
            }
        }

        public RichTraceLevel Level
        {
            get
            {
                return this._level;
            }
            set
            {
                this._level = value;
            }
        }

        public int ReopenTimeMsec
        {
            get
            {
                return this._reopenTimeMsec;
            }
            set
            {
                this._reopenTimeMsec = value;
            }
        }
    }
}
