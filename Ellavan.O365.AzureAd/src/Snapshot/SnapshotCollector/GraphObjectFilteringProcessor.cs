/*
 * Drops Graph objects whose ObjectId was already seen (ignoring case) and objects whose
 * data-member values are all empty or exactly 36 characters long.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	internal class GraphObjectFilteringProcessor<T> : Processor<T> where T : IGraphObject
	{
		private readonly HashSet<String> _Ids = new HashSet<String>(StringComparer.OrdinalIgnoreCase);

		public GraphObjectFilteringProcessor()
		{
		}

		protected override bool ProcessCore(T item)
		{
			// The id is recorded before the value check, so an object skipped below still blocks
			// later objects with the same id.
			if (!_Ids.Add(item.ObjectId))
			{
				return false;
			}

			bool result = true;

			// One value that is non-empty and not 36 characters long keeps the object: values ""
			// and "Sales" pass, while a set of only empty or 36-character values is skipped.
			foreach (KeyValuePair<String, String> pair in item.GetDataMemberPropertyValues())
			{
				if (String.IsNullOrEmpty(pair.Value) || pair.Value.Length == 36)
				{
					continue;
				}

				result = false;
				break;
			}

			if (!result)
			{
				return true;
			}

			Trace.TraceInformation("Processing object '{0}' was skipped: one of the required fields didn't match filtering criteria.", item.ObjectId);

			return false;
		}
	}
}
