/*
 * Pairs a source set id with a string that the constructor receives as token and exposes as Data.
 * Both values are fixed at construction.
 */
namespace Ellavan.Common.DcLib.Dto
{
    public class FeedConsumer
    {
        private readonly long sourceSetId;
        private readonly string data;

        public FeedConsumer(long ssId, string token)
        {
            sourceSetId = ssId;
            data = token;
        }

        public long SourceSetId
        {
            get
            {
                FeedConsumer h = this;
                return h.sourceSetId;
            }
        }

        public string Data
        {
            get
            {
                FeedConsumer h = this;
                return h.data;
            }
        }
    }
}
