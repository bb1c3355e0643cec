/*
 * Session record: a settable 64-bit id, a date, and a flag marking the zero session.
 */
using Catalogs.SQLProvider.Use;
using System;
using System.Data.SqlClient;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public interface IConfRepSession
    {
        long SessionId { get; set; }

        DateTime SessionDate { get; set; }

        bool ZeroSession { get; set; }
    }
}
