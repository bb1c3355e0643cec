/*
 * Holds verifier tuning values, with offsets in seconds and plain defaults that LoadGeneric saves
 * when no file exists. The setters accept any int, negative values included.
 */
namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class GraphApiLogonsVerifierSettings
    {
        /// <summary>
        /// Default 86400 s (24 h); with the 23 h end offset the left interval spans one hour.
        /// </summary>
        private int leftIntervalStartOffsetSeconds = 3600 * 24;

        private int leftIntervalEndOffsetSeconds = 3600 * 23;

        /// <summary>
        /// Default 3 seconds.
        /// </summary>
        private int leftIntervalIntersectionSeconds = 3;

        /// <summary>
        /// Default 10800 s (3 h); with the 3600 s end offset the right interval spans two hours.
        /// </summary>
        private int rightIntervalStartOffsetSeconds = 3600 * 3;

        private int rightIntervalEndOffsetSeconds = 3600;

        /// <summary>
        /// Default 2.
        /// </summary>
        private int threadPoolSize = 2;

        /// <summary>
        /// Default 3.
        /// </summary>
        private int failIntervalRetryCount = 3;


        public GraphApiLogonsVerifierSettings()
        {

        }

        public int LeftIntervalStartOffsetSeconds
        {
            get
            {
                return this.leftIntervalStartOffsetSeconds;
            }

            set
            {
                this.leftIntervalStartOffsetSeconds = value;
            }
        }

        public int LeftIntervalEndOffsetSeconds
        {
            get
            {
                return this.leftIntervalEndOffsetSeconds;
            }

            set
            {
                this.leftIntervalEndOffsetSeconds = value;
            }
        }

        public int LeftIntervalIntersectionSeconds
        {
            get
            {
                return this.leftIntervalIntersectionSeconds;
            }

            set
            {
                this.leftIntervalIntersectionSeconds = value;
            }
        }

        public int RightIntervalStartOffsetSeconds
        {
            get
            {
                return this.rightIntervalStartOffsetSeconds;
            }

            set
            {
                this.rightIntervalStartOffsetSeconds = value;
            }
        }

        public int RightIntervalEndOffsetSeconds
        {
            get
            {
                return this.rightIntervalEndOffsetSeconds;
            }

            set
            {
                this.rightIntervalEndOffsetSeconds = value;
            }
        }

        public int ThreadPoolSize
        {
            get
            {
                return this.threadPoolSize;
            }
            set
            {
                this.threadPoolSize = value;
            }
        }

        public int FailIntervalRetryCount
        {
            get
            {
                return this.failIntervalRetryCount;
            }

            set
            {
                this.failIntervalRetryCount = value;
            }
        }
    }
}
