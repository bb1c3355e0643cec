/*
 * Builds a document classifier by wrapping the given classifier reference and classifier service
 * in an AsyncDocumentClassifier.
 */
using Ellavan.Common.DcLib;
using Ellavan.SQLA.DcLib.Core;
using Ellavan.SQLA.DcLib.Services;

namespace Ellavan.SQLA.DcLib
{
  public static class DcFactory
  {
    public static IDocumentClassifier<VelleNoSqlDocumentQuery> CreateClassifier(object classifierRef, VelleNoSqlDocumentClassifierService cs)
    {
      return new AsyncDocumentClassifier(classifierRef, cs);
    }
  }
}
