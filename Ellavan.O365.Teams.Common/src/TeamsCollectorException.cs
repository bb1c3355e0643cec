/*
 * Collector exception that carries an optional Annotation string alongside its message. The
 * annotation survives .NET serialization because GetObjectData writes it and the serialization
 * constructor reads it back under the same "Annotation" key.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Teams.Common
{
  [Serializable]
  public class TeamsCollectorException : TeamsExceptionBase
  {
    #region Constructors

    public TeamsCollectorException(string message, string annotation = null) : base(message)
    {
      Annotation = annotation;
    }

    public TeamsCollectorException(string message, Exception innerException, string annotation = null) : base(message, innerException)
    {
      Annotation = annotation;
    }

    protected TeamsCollectorException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
    base(serializationInfo, streamingContext)
    {
      // The key must stay identical to the one written in GetObjectData; otherwise GetString
      // throws when the entry is missing.
      Annotation = serializationInfo.GetString("Annotation");
    }

    #endregion //Constructors

    #region Properties

    public string Annotation { get; private set; }

    #endregion //Properties

    #region ISerializable

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
        throw new ArgumentNullException("info");

      info.AddValue("Annotation", Annotation);

      // The base call is still needed after adding the annotation, because it stores the message
      // and inner exception.
      base.GetObjectData(info, context);
    }

    #endregion //ISerializable
  }
}
