/*
 * Holds tunable settings for collecting mail folders: the Graph batch size, retry and wait values
 * for batching, a page size, and a global retry count and timeout. Each property is a plain
 * get/set over a field with a default value. No range checks are made, so zero or negative values
 * are stored as given. ToString writes every setting as one Name=Value line, which gives a
 * readable dump of the values in effect.
 */
namespace Ellavan.O365.AzureAd
{
    public class MailFoldersCollectionSettings
    {
        /// <summary>
        /// The defaults are batch size 20, retry-after enforcement off, minimum retry-after 60,
        /// error retry count 3, both wait times 0, page size 100, global retry count 2 and global
        /// retry timeout 10.
        /// </summary>
        private int _batchSize = 20;
        private bool _batchingEnsureRetryAfterTime = false;
        private int _batchingMinimumRetryAfterTime = 60;
        private int _batchingErrorRetryCount = 3;
        /// <summary>
        /// _nextPageWaitTime and _mandatoryWaitTime back BatchingNextPageWaitTime and
        /// BatchingMandatoryWaitTime, so the field and property names differ.
        /// </summary>
        private int _nextPageWaitTime = 0;
        private int _mandatoryWaitTime = 0;
        /// <summary>
        /// _researchItemsPageSize backs MailboxesPageSize, not a property with a matching name.
        /// </summary>
        private int _researchItemsPageSize = 100;
        private int _globalRetryCount = 2;
        private int _globalRetryTimeout = 10;

        /// <summary>
        /// A value of 0 or less is accepted unchanged here, so any check on it must be made by the
        /// code that uses it.
        /// </summary>
        public int MsGraphBatchSize
        {
            get
            {
                return _batchSize;
            }

            set
            {
                _batchSize = value;
            }
        }

        public bool BatchingEnsureRetryAfterTime
        {
            get
            {
                return _batchingEnsureRetryAfterTime;
            }
            set
            {
                _batchingEnsureRetryAfterTime = value;
            }
        }

        public int BatchingMinimumRetryAfterTime
        {
            get
            {
                return _batchingMinimumRetryAfterTime;
            }

            set
            {
                _batchingMinimumRetryAfterTime = value;
            }
        }

        public int BatchingErrorRetryCount
        {
            get
            {
                return _batchingErrorRetryCount;
            }
            set
            {
                _batchingErrorRetryCount = value;
            }
        }

        public int BatchingNextPageWaitTime
        {
            get
            {
                return _nextPageWaitTime;
            }
            set
            {
                _nextPageWaitTime = value;
            }
        }

        public int BatchingMandatoryWaitTime
        {
            get
            {
                return _mandatoryWaitTime;
            }

            set
            {
                _mandatoryWaitTime = value;
            }
        }

        public int MailboxesPageSize
        {
            get
            {
                return _researchItemsPageSize;
            }

            set
            {
                _researchItemsPageSize = value;
            }
        }

        public int GlobalRetryCount
        {
            get
            {
                return _globalRetryCount;
            }
            set
            {
                _globalRetryCount = value;
            }
        }

        public int GlobalRetryTimeoutSec
        {
            get
            {
                return _globalRetryTimeout;
            }
            set
            {
                _globalRetryTimeout = value;
            }
        }

        /// <summary>
        /// Lines are separated by \r\n, with no separator after the last line. With the defaults,
        /// the first line reads MsGraphBatchSize=20 and the last reads GlobalRetryTimeoutSec=10.
        /// </summary>
        public override string ToString()
        {
            return $"MsGraphBatchSize={MsGraphBatchSize}\r\n" +
                $"BatchingEnsureRetryAfterTime={BatchingEnsureRetryAfterTime}\r\n" +
                $"BatchingMinimumRetryAfterTime={BatchingMinimumRetryAfterTime}\r\n" +
                $"BatchingErrorRetryCount={BatchingErrorRetryCount}\r\n" +
                $"BatchingNextPageWaitTime={BatchingNextPageWaitTime}\r\n" +
                $"BatchingMandatoryWaitTime={BatchingMandatoryWaitTime}\r\n" +
                $"MailboxesPageSize={MailboxesPageSize}\r\n" +
                $"GlobalRetryCount={GlobalRetryCount}\r\n" +
                $"GlobalRetryTimeoutSec={GlobalRetryTimeoutSec}";
        }
    }
}
