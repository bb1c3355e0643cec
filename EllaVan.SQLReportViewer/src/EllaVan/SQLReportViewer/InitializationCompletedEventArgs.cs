/*
 * Carries an exception given at construction; Error exposes it read-only.
 */
using System;

namespace EllaVan.SQLReportViewer
{
  public class InitializationCompletedEventArgs
  {
    public InitializationCompletedEventArgs(Exception ex)
    {
      _Error = ex;
    }

    private Exception _Error;

    public Exception Error
    {
      get { return _Error; }
    }
  }
}
