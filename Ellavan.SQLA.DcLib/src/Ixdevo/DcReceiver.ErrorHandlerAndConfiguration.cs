/*
 * Declares the callback signature for reporting receive errors, and a configuration contract that
 * pairs receiver settings with a source selector.
 */
using System;

using Ellavan.Common.DcLib;
using Ellavan.SQLA.DcLib.Core;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
    public delegate void DcReceiveErrorEventHandler(object sender, string serverInstance, string dbName, SeverityLevel severity, Exception ex);

    public interface IDcReceiverConfiguration
    {
        IDcReceiverSettings Settings { get; }
        VelleNoSqlSourceSelector SourceSelector { get; }
    }
}
