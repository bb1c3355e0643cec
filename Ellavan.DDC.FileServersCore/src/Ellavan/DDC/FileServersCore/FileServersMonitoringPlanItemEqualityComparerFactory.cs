/*
 * Maps a monitoring-plan scope item type to the equality comparer used to match its plan items.
 * File shares get PlanItemsMappingComparer, and each listed computer or storage-system type gets
 * ComputerEqualityComparer.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System.Collections.Generic;
	using Ellavan.DataClassification;
	using Ellavan.DataClassification.Core;

	public class FileServersMonitoringPlanItemEqualityComparerFactory : IMonitoringPlanItemEqualityComparerFactory
	{
		/// <summary>
		/// The comparer instances are static and shared by every caller; the keys use the default
		/// case-sensitive string comparison.
		/// </summary>
		private readonly static Dictionary<string, IMonitoringPlanItemsMappingEqualityComparer> _mapping =
			new Dictionary<string, IMonitoringPlanItemsMappingEqualityComparer>
			{
				{ConfigStorePaths.ScopeItemFileShareType, new PlanItemsMappingComparer()},
				{ConfigStorePaths.ScopeItemComputerType, new ComputerEqualityComparer()},
				{ConfigStorePaths.ScopeItemCelerraType, new ComputerEqualityComparer()},
				{ConfigStorePaths.ScopeItemIsilonType, new ComputerEqualityComparer()},
				{ConfigStorePaths.ScopeItemNetAppType, new ComputerEqualityComparer()},
				{ConfigStorePaths.ScopeItemNutanixComputerType, new ComputerEqualityComparer()},
				{ConfigStorePaths.ScopeItemSynologyComputerType, new ComputerEqualityComparer()},
				{ConfigStorePaths.ScopeItemQumuloComputerType, new ComputerEqualityComparer()},
			};

		public IMonitoringPlanItemsMappingEqualityComparer EqualityComparer(string itemType)
		{
			// An item type missing from the map throws KeyNotFoundException instead of returning
			// null.
			return _mapping[itemType];
		}
	}
}
