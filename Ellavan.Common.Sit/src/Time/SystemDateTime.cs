/*
 * IDateTime backed by the system clock; each property read queries DateTime anew, and one shared
 * stateless instance is exposed through Instance.
 */
using System;

namespace Ellavan.Common.Sit.Time
{
    public class SystemDateTime : IDateTime
    {
        private static readonly SystemDateTime _instance = new SystemDateTime();

        public DateTime Now
        {
            get { return DateTime.Now; }
        } 

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }

        public static SystemDateTime Instance
        {
            get { return _instance; }
        }
    }
}
