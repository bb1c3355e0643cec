namespace Ellavan.Cancellation.Oracle.Builders
{
	using System.Collections.Generic;
	using Ellavan.Cancellation.ActivityRecords;
	using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;

	/// <summary>
	/// The Direct Path API.
	/// </summary>
	internal class DirectPathAPI: ActivityRecordsBuilder
	{
		internal DirectPathAPI(string instance, string containerName, bool isCluster)
		    : base(instance, containerName, isCluster)
		{
		}

		/// <summary>
		/// Load value.
		/// </summary>
		internal const int LoadValueNum = 1;

        /// <summary>
        /// All value.
        /// </summary>
        internal const int AllValueNum = 2;

		/// <summary>
		/// Gets action type.
		/// </summary>
		/// <returns></returns>
		internal override ActionType GetActionType()
		{
			// Both action values map to a modification; the literals equal LoadValueNum and
			// AllValueNum.
			switch (Row.Action)
			{
				case 1:
				case 2:
				{
					// A nonzero return code marks the load as failed.
					return Row.ReturnCode != 0 ? ActionType.FailedModify : ActionType.Modified;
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
			return ObjectType.DirectPathAPI;
		}

		/// <summary>
		/// Gets properties.
		/// </summary>
		/// <returns></returns>
		internal override IDictionary<string, string> GetProperties()
		{
			IDictionary<string, string> properties = base.GetProperties();
			// The loaded columns value is added only when not empty.
			AddPropertieIfNotEmpty(Row.DirectPathLoadApiColumnsLoaded, q.dd(1696338003), properties);
			return properties;
		}
	}
}
