/*
 * Wraps an existing property context and passes reads, writes and enumeration through to it.
 * Alongside, it keeps a running weight built from key and value lengths, and a set of the property
 * names that were written. CreateContext copies only those written names, with their current
 * values, into a new context for the same object id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class UpdatedObjectPropertiesContext : IObjectPropertiesContext
	{
		private IObjectPropertiesContext updatedProperties;
		private long weight;
		/// <summary>
		/// Case-insensitive, so writing "City" and then "city" records one name; names are only
		/// ever added here.
		/// </summary>
		private HashSet<string> updatedPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public UpdatedObjectPropertiesContext(IObjectPropertiesContext context)
		{
			// Seeds the weight from every existing pair: key "City" with value "Oslo" adds 4 + 4 =
			// 8.
			foreach (var Property in context)
			{
				SetnewWeight(Weight + Property.Key.Length);
				SetnewWeight(Weight + Property.Value.Length);
			}
			updatedProperties = context;
		}

		public bool TryGetPropertyValue(String propertyName, out String value)
		{
			value = null;
			return updatedProperties.TryGetPropertyValue(propertyName, out value);
		}

		public void UpdatePropertyValue(String propertyName, String value)
		{
			// A null value is stored as empty, so it adds nothing to the weight.
			if (value == null) value = string.Empty;
			String oldPropertyValue;
			TryGetPropertyValue(propertyName, out oldPropertyValue);

			// Only the old value's length is taken back; key lengths are not touched. With weight
			// 8, changing "Oslo" to "Bergen" gives 8 - 4 + 6 = 10.
			if (!string.IsNullOrEmpty(oldPropertyValue))
			{
				SetnewWeight(Weight - oldPropertyValue.Length);
			}

			updatedPropertyNames.Add(propertyName);
			updatedProperties.UpdatePropertyValue(propertyName, value);
			SetnewWeight(Weight + value.Length);
		}

		public long Weight
		{
			get => weight;
		}

		private void SetnewWeight(long _weight)
		{
			weight = _weight;
		}

		public Guid ObjectId
		{
			get => updatedProperties.ObjectId;
		}

		public IObjectPropertiesContext CreateContext()
		{
			// Returns null rather than an empty context when nothing was written.
			if (!updatedPropertyNames.Any())
				return null;
			var updatedPropertiesContext = new ObjectPropertiesContext(ObjectId);
			foreach (var updatedPropertyName in UpdatedProperties)
			{
				TryGetPropertyValue(updatedPropertyName, out var value);
				updatedPropertiesContext.UpdatePropertyValue(updatedPropertyName, value);
			}

			return updatedPropertiesContext;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => updatedProperties.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => updatedProperties.GetEnumerator();

		public IEnumerable<String> UpdatedProperties
		{
			get => updatedPropertyNames;
		}
	}
}
