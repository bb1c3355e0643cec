/*
 * Contract exposing a database's name and whether it exists.
 */
namespace Ellavan.ADA.Common
{
    public interface IDatabase
    {
        string Name { get; }

        bool Exist { get; }
    }
}
