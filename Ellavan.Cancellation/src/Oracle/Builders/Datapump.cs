namespace Ellavan.Cancellation.Oracle.Builders
{
	using System.Collections.Generic;
	using System.Linq;
	using Ellavan.Cancellation.ActivityRecords;
	using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;

	/// <summary>
	/// The Data pump.
	/// </summary>
	internal class Datapump: ActivityRecordsBuilder
	{
		internal Datapump(string instance, string containerName, bool isCluster)
		    : base(instance, containerName, isCluster)
		{
		}

		/// <summary>
		/// Export value.
		/// </summary>
		internal const int ExportValueNum = 1;

		/// <summary>
		/// Import value.
		/// </summary>
		internal const int ImportValueNum = 2;

        /// <summary>
        /// All value.
        /// </summary>
        internal const int AllValueNum = 3;

		/// <summary>
		/// Gets action type.
		/// </summary>
		/// <returns></returns>
		internal override ActionType GetActionType()
		{
			// Import counts as a modification; export and the combined value count as reads; any
			// other action becomes Undefined.
			switch (Row.Action)
			{
				case ImportValueNum:
				{
					return Row.ReturnCode != 0 ? ActionType.FailedModify : ActionType.Modified;
				}

				case ExportValueNum:
				case AllValueNum:
				{
					return Row.ReturnCode != 0 ? ActionType.FailedRead : ActionType.Read;
				}

				default:
					return ActionType.Undefined;
			}
		}

		/// <summary>
		/// Gets object type.
		/// </summary>
		/// <returns></returns>
		internal override ObjectType GetObjectType()
		{
			return ObjectType.Datapump;
		}

		/// <summary>
		/// Gets object path.
		/// </summary>
		/// <returns></returns>
		internal override string GetObjectPath()
		{
			// Falls back to the base path when no matching name and value pair is found.
			string[] file = FetchTextParameters(Row.DatapumpTextParameters, q.dd(1696337975));
			// Index 1 is the value half of the pair that FetchTextParameters returns.
			return file == null ? base.GetObjectPath() : file[1];
		}

		/// <summary>
		/// Gets properties.
		/// </summary>
		/// <returns></returns>
		internal override IDictionary<string, string> GetProperties()
		{
			IDictionary<string, string> properties = base.GetProperties();
			// Each boolean parameter is added only when present in the text; absent ones leave the
			// properties unchanged.
			AddAppraiserProp(Row.DatapumpBoolParameters, q.dd(1696337935), properties);
			AddAppraiserProp(Row.DatapumpBoolParameters, q.dd(1696337951), properties);
			AddAppraiserProp(Row.DatapumpBoolParameters, q.dd(1696338035), properties);
			return properties;
		}

		/// <summary>
		/// Adds the appraiser to properties.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="appraiser"></param>
		/// <param name="properties"></param>
		private void AddAppraiserProp(string text, string appraiser, IDictionary<string, string> properties)
		{
			string[] key = FetchTextParameters(text, appraiser);
			if (key != null)
			{
				// Index 1 is passed as the value and index 0 as the key, so the parameter name
				// becomes the property key.
				AddPropertieIfNotEmpty(key[1], key[0], properties);
			}
		}

		/// <summary>
		/// Fetches text parameters.
		/// </summary>
		/// <param name="ext"></param>
		/// <param name="appraiser"></param>
		/// <returns></returns>
		private static string[] FetchTextParameters(string ext, string appraiser)
		{
			// Entries are split by one separator, then each into parts; only a two-part entry
			// whose first part equals the name exactly matches, and the first match wins. Returns
			// null when none match.
			return ext.Split(new[] { q.dd(1696337992) }, System.StringSplitOptions.RemoveEmptyEntries)
				.Select(par => par.Split(new[] { q.dd(1696337964) }, System.StringSplitOptions.RemoveEmptyEntries))
				.FirstOrDefault(param => param.Length == 2 && param[0].Equals(appraiser));
        }
    }
}
