/*
 * Holds query text with its column names, which are copied into a new list at construction.
 */
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle
{
		internal class Query
		{
		internal readonly List<string> Columns;

public Query(string query, IEnumerable<string> columns)
				{
						QueryText = query;
						Columns = new List<string>(columns);
				}
				internal readonly string QueryText;
		}
}
