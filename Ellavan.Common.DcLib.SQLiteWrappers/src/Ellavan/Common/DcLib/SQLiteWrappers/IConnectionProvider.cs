/*
 * Supplies new SQLite connections through a single factory method.
 */
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public interface IConnectionProvider
    {
        SQLiteConnection CreateConnection();
    }
}
