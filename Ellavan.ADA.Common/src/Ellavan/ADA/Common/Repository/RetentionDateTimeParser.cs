using System;
namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// Explicit method for parsing timestamps from common file name patterns SI-T
    /// </summary>
    /// <param name="file"></param>
    /// <param name="timestamp"></param>
    /// <returns></returns>
    public delegate bool RetentionDateTimeParser(string file, out DateTime timestamp);
}
