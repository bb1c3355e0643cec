/*
 * Immutable, serializable bundle of item collection options: a thread count, flags for whether
 * list items and share-by-link objects are collected, a row limit for list item queries, a site
 * collection type and an external settings object. Values are stored exactly as passed, without
 * validation, and read back through get-only properties.
 */
using System;
using Ellavan.Spa.Common.Sit.Config.External;

namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Binary serialization includes every field, so the IExternalSettings implementation held here
	/// must itself be serializable for that to succeed.
	/// </summary>
	[Serializable]
	internal class ItemCollectSettings
	{
		private readonly int threadCount;
		private readonly bool collectListItems;
		private readonly bool collectShareByLinkObjects;
		private readonly int listItemQueryRowLimit;
		private readonly SiteCollectionType siteCollectionType;
		private readonly IExternalSettings externalSettings;

		public ItemCollectSettings(
			int threads,
			bool collectListItems,
			bool collectShareByLinkObjects,
			int listItemQueryRowLimit,
			SiteCollectionType siteCollectionType,
			IExternalSettings externalSettings)
		{
			// The parameter named threads becomes threadCount; no range check is made, so zero or
			// negative counts pass through unchanged.
			this.threadCount = threads;
			this.collectListItems = collectListItems;
			this.collectShareByLinkObjects = collectShareByLinkObjects;
			this.listItemQueryRowLimit = listItemQueryRowLimit;
			this.siteCollectionType = siteCollectionType;
			this.externalSettings = externalSettings;
		}

		public int ThreadCount => threadCount;

		public bool CollectListItems => collectListItems;

		public bool CollectShareByLinkObjects => collectShareByLinkObjects;

		public int ListItemQueryRowLimit => listItemQueryRowLimit;

		public IExternalSettings ExternalSettings => externalSettings;

		public SiteCollectionType SiteCollectionType => siteCollectionType;
	}
}
