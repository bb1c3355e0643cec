/*
 * Disposable cache of AIC host entries keyed by HostItemKey, with add, remove, lookup and key
 * listing, plus a separate Save call.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache {
	internal interface IAicHostNameCacheStorage : IDisposable {
		void Add( HostItemKey itemKey, CachedAicHost value );
		void Remove( HostItemKey itemKey );
		void Save();
		bool TryGetValue( HostItemKey itemKey, out CachedAicHost value );

		ICollection<HostItemKey> Keys {
			get;
		}
	}
}
