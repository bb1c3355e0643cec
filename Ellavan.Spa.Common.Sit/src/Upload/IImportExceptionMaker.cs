/*
 * Declares a builder of SitSessionImportException from an item id, name, severity and exception.
 */
namespace Ellavan.Spa.Common.Sit.Upload
{
    using System;
    using Ellavan.Common.SitLib.Upload.Importer;
    
    internal interface IImportExceptionMaker
    {
        SitSessionImportException CreateException(object id, string name, SeverityLevel severity, Exception exception);
    }
}
