using System;
using System.Data;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Writes counts by class with bulk copy, and gives the query that clears them.
    /// </summary>
    public interface IObjectsCountByClassesDataWriter : IDisposable
    {
        /// <summary>
        /// Bulk copy data.
        /// </summary>
        /// <param name="objectsCountByClasses">Data source.</param>
        /// <returns>Data table contained inserted data.</returns>
        DataTable Insert(IObjectsCountByClasses objectsCountByClasses);

        /// <summary>
        /// Returns SQL Server delete query.
        /// </summary>
        /// <returns>Delete query.</returns>
        string DeleteQuery();
    }
}
