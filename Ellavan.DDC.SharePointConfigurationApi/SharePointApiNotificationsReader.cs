// Part of Ellavan.DDC.SharePointConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfigurationApi
{
    /// <summary>
    /// The SharePointApi data source's sent notifications file, "SharePointApi.Notifications.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointApiNotificationsReader : NotificationsReaderBase
    {
        public SharePointApiNotificationsReader(ILogWriter logWriter)
            : base("SharePointApi.Notifications.xml", "<DDCNotifications />", logWriter)
        {
        }
    }
}
