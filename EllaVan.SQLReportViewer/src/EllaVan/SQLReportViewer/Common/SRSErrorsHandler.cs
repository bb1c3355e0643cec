/*
 * Turns an exception into user-facing error text: a SOAP fault yields its ExceptionMessage detail
 * (or its Message) unchanged, while any other exception yields its whole inner-exception chain.
 */
using System;

namespace EllaVan.SQLReportViewer.Common
{
  public static class SRSErrorsHandler
  {
    public static string CreateErrorDetails(Exception ex)
    {
      string exTxt = string.Empty;
      if (ex is System.Web.Services.Protocols.SoapException)
      {        
        System.Web.Services.Protocols.SoapException ost = ex as System.Web.Services.Protocols.SoapException;
        if (ost.Detail != null && ost.Detail["ExceptionMessage"] != null)
          exTxt = ost.Detail["ExceptionMessage"].InnerText;
        else
          exTxt = ost.Message;
      }
      else
      {
        Exception lex = ex;
        exTxt =AddPoint(ex.Message);

        // Walks down to the innermost exception, one line per level, each ending in a period; for
        // example "Outer" wrapping "Inner." gives "Outer." and "Inner." on two lines.
        while (lex.InnerException != null)
        {
          lex = lex.InnerException;
          exTxt += Environment.NewLine + AddPoint(lex.Message);
        }
      }

      return exTxt;
    }

    private static string AddPoint(string e)
    {
      while (true)
      {
        if (e.EndsWith("."))
          return e;
        else
          return e + ".";
      }
    }
  }
}
