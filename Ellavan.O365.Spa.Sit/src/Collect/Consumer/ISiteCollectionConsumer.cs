/*
 * Disposable consumer that takes a site and its SharePoint groups and creates the web-level
 * consumer for them.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.Consumer {
	internal interface ISiteCollectionConsumer : IDisposable {
		IWebConsumer GetWebConsumer( Site site, IEnumerable<SharePointGroup> groups );
	}
}
