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
