/*
 * Contract that reads a sequence of objects using a given configuration.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
  public interface IMissingFoldersReader
  {
    IEnumerable<DataClassificationObject> Read(DataDiscoveryConfiguration configuration);
  }
}
