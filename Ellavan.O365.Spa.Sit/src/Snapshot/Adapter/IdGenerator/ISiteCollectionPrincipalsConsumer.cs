/*
 * Receives principals for a site collection id, either as a sequence or one at a time.
 */
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator {
	public interface ISiteCollectionPrincipalsConsumer {
		void Put( int scId, IEnumerable<Principal> principals );
		void Put( int scId, Principal instance );
	}
}
