/*
 * Extends the computer source contract so that each source also exposes a secured account and a
 * string identifier.
 */
using Ellavan.PELVEVO.SessionInterfaces;
using ComputerCollectionManagement.Interfaces;
using System.Security;
using System.Security.Cryptography;

using Ellavan.Common.ComputerCollection;

namespace Ellavan.UAVR.ConfigServer
{
  public interface IComputerSource2 : IComputerSource
  {
    SecuredAccount Account { get; }

    string Id { get; }
  };
}
