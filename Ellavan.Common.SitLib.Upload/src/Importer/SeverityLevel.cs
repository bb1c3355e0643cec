/*
 * Error event signature carrying the sender, the item name, a Warning-or-Error severity and the
 * exception.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    public delegate void ImportErrorEventHandler(object sender, string mpItemName, SeverityLevel severity, Exception ex);

    public enum SeverityLevel { Warning, Error };
}
