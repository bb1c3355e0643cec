// Part of Ellavan.DDC.FileServersConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfigurationApi
{
    /// <summary>
    /// The FileServersApi data source's sent notifications file, "FileServersApi.Notifications.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class FileServerApiNotificationsReader : NotificationsReaderBase
    {
        public FileServerApiNotificationsReader(ILogWriter logWriter)
            : base("FileServersApi.Notifications.xml", "<DDCNotifications />", logWriter)
        {
        }
    }
}
