/*
 * Describes a consumer by type id and token, with the time when it may consume again.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Common.DcLib.Storage;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public class ConsumerData : ICloneable
    {
        public ConsumerData()
        {
            // Defaults to the current UTC time, converted to Unix time by CommonDbOperator.
            ReConsumeTimeStamp = CommonDbOperator.ToUnixTime(DateTime.UtcNow);
        }

        public string ConsumerTypeId;
        public string Token;
        public int ReConsumeTimeStamp;

        private static readonly DataContractSerializer sm_serializer = new DataContractSerializer(typeof(ConsumerData));
        /// <summary>
        /// Shallow copy; every field is a string or an int, so the clone shares no mutable state.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
