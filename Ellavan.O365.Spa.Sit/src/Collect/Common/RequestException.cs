using System;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  /// <summary>
  /// Holds a numeric error code and a type name alongside the message.
  /// </summary>
  class RequestException : Exception
  {
    private readonly long _errorCode;
    private readonly string _typeName;
    
    public RequestException(string message, long code, string typeName) : base(message)
    {

      _errorCode = code;
      _typeName = typeName;
    }

    /// <summary>
    /// A reply that does not have the expected form, with no error code (Collector's
    /// DeserializeTypedObject): the code is 0 and the type name empty.
    /// </summary>
    public RequestException(string message) : this(message, 0, string.Empty)
    {
    }

    public long ErrorCode
    {
      get { return _errorCode; }
    }

    public string ErrorTypeName
    {
      get { return _typeName; }
    }
  }
}
