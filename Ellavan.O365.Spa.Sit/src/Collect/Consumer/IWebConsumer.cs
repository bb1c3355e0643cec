/*
 * Disposable consumer that yields a site-object consumer for each web it is given.
 */
using System;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.Consumer {
	internal interface IWebConsumer : IDisposable {
		ISiteObjectConsumer GetSiteObjectConsumer( Web web );
	}
}
