/*
 * An exception that carries two object ids, a type text, a name text and an optional assembly
 * name, and passes no message to Exception.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ObjectReferenceException : Exception
{
    readonly ObjectId m_Parent;
    readonly ObjectId m_Source;
    readonly string m_SourceName;
    readonly string m_SourceType;
    readonly string m_RelatedAssembly;

    public ObjectReferenceException(ObjectId parent, ObjectId source, string sourceType, string sourceName)
    {
        m_Parent = parent;
        m_Source = source;
        m_SourceName = sourceName;
        m_SourceType = sourceType;
    }
    public ObjectReferenceException(ObjectId parent, ObjectId source, string sourceType, string sourceName, string relatedAssembly)
        : this(parent, source, sourceType, sourceName)
    {
        // Set only by this overload, so GetThirdText returns null when the four-argument
        // constructor was used.
        m_RelatedAssembly = relatedAssembly;
    }

    /// <summary>
    /// The getters map in a fixed order: first id is the parent, second id is the source, first
    /// text is the source type, second text is the source name.
    /// </summary>
    public ObjectId GetFirstObjectId()
    {
        return m_Parent;
    }
    public ObjectId GetSecondObjectId()
    {
        return m_Source;
    }
    public string GetSecondText()
    {
        return m_SourceName;
    }
    public string GetFirstText()
    {
        return m_SourceType;
    }
    public string GetThirdText()
    {
        return m_RelatedAssembly;
    }
}
