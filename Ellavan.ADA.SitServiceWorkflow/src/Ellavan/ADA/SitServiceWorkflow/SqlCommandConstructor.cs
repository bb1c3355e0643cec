/*
 * Builds SQL command text by string concatenation for parameterised INSERTs, CREATE INDEX and
 * CREATE TABLE. Column names are wrapped in square brackets, while table names are inserted
 * exactly as given. Every method is static and returns only the text, so running the command and
 * binding its parameters is up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SqlCommandConstructor
	{
		public static string CreateCommandInsert(
			string tableName,
			IEnumerable<string> columns)
		{
			var sqlQueryFields = columns
				.Select(column => $"[{column}]")
				.ToArray();

			var sqlQueryFieldsString = string.Join(", ", sqlQueryFields);

			var sqlCommandBuilder = new StringBuilder(
				$"INSERT INTO {tableName} (");

			sqlCommandBuilder.Append(sqlQueryFieldsString);
			sqlCommandBuilder.Append(") VALUES (");

			// Parameter names swap '-' and ' ' for '_' while the bracketed column keeps them, so "user-id"
			// binds to @user_id and callers must name parameters that way.
			var mappedColumns = columns
				.Select(column => $"@{column.Replace('-', '_').Replace(' ', '_')}")
				.ToArray();

			var mappedColumnsQueryString = string.Join(", ", mappedColumns);

			sqlCommandBuilder.Append(mappedColumnsQueryString);
			sqlCommandBuilder.Append(")");

			return sqlCommandBuilder.ToString();
		}

		/// <summary>
		/// The index name is the lower-cased table name followed by the lower-cased properties
		/// joined by underscores, so Users with Sid and Name gives CREATE INDEX users_sid_name ON
		/// Users ([Sid], [Name]).
		/// </summary>
		public static string CreateCommandCreateIndex(
			string tableName,
			List<string> indexProperties,
			bool unique)
		{
			var sqlCommandBuilder = new StringBuilder();

			var uniqueText = unique
				? "UNIQUE "
				: String.Empty;

			// Make first index name
			sqlCommandBuilder.Append($"CREATE {uniqueText}INDEX {tableName.ToLower()}_" + String.Join("_", indexProperties.Select(l => l.ToLower())));

			// Index table's creation
			sqlCommandBuilder.Append($" ON {tableName} (" + String.Join(", ", indexProperties.Select(l => $"[{l}]")));

			sqlCommandBuilder.Append(")");
			return sqlCommandBuilder.ToString();
		}

		public static string CreateCommandCreateTable(
			string tableName,
			Dictionary<string, string> properties)
		{
			var sqlCommandBuilder = new StringBuilder();
			sqlCommandBuilder.Append($"CREATE TABLE {tableName} (");

			foreach (var keyPair in properties)
			{
				sqlCommandBuilder.Append($"[{keyPair.Key}] {keyPair.Value}, ");
			}

			// TrimEnd drops the ", " left after the last column; an empty dictionary leaves
			// nothing to trim and yields CREATE TABLE T ().
			return sqlCommandBuilder.ToString().TrimEnd(',', ' ') + ")";
		}
	}
}
