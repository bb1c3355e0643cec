using Ellavan.Common.Services.Serialization.Deserialized;

/// <summary>
/// Converts serialized records into deserialized instances.
/// </summary>
internal static class DeserializedFactory
{
    #region Methods

    /// <summary>
    /// Converts the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The deserialized class or null.</returns>
    internal static DeserializedClass ToDeserialized(SerializedValue value)
    {
        // Values of type ValueBase are cast to ContextHolder, so ValueBase must derive from
        // ContextHolder for this cast to succeed.
        ValueBase valueBase = value as ValueBase;
        if (valueBase != null)
        {
            return ToDeserialized((ContextHolder)valueBase);
        }

        ContextHolder contextHolder = value as ContextHolder;
        if (contextHolder != null)
        {
            return ToDeserialized(contextHolder);
        }

        // Any other value type returns null, so callers must check the result.
        return null;
    }

    /// <summary>
    /// Converts the specified context holder.
    /// </summary>
    /// <param name="holder">The holder.</param>
    /// <returns>The deserialized class.</returns>
    internal static DeserializedClass ToDeserialized(ContextHolder holder)
    {
        // The result carries only the context's name as its type name. No members are filled.
        return FromTypeInfo(holder.GetContext());
    }

    /// <summary>
    /// Creates a deserialized class named after the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>The deserialized class.</returns>
    internal static DeserializedClass FromTypeInfo(ExecutionContext context)
    {
        DeserializedClass result = new DeserializedClass();
        result.Type.Name = context.GetName();
        return result;
    }

    /// <summary>
    /// Converts the specified primitive record.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>The deserialized primitive.</returns>
    internal static DeserializedPrimitive ToDeserialized(PrimitiveRecord record)
    {
        // The type name comes from a lookup table keyed by a number.
        DeserializedPrimitive result = new DeserializedPrimitive { Type = { Name = StringLookup.GetString(-1813147762) } };
        result.SetValue(record.Text());
        return result;
    }

    /// <summary>
    /// Converts the specified object reference.
    /// </summary>
    /// <param name="reference">The reference.</param>
    /// <returns>The deserialized reference.</returns>
    internal static DeserializedReference ToDeserialized(ObjectNullMultipleRecord reference)
    {
        DeserializedReference result = new DeserializedReference();
        result.SetReferenceId(reference.GetReferenceId());
        return result;
    }

    /// <summary>
    /// Converts the specified null record.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>The deserialized primitive without a value.</returns>
    internal static DeserializedPrimitive ToDeserialized(NullValueMarker record)
    {
        DeserializedPrimitive result = new DeserializedPrimitive();
        // A null record becomes a primitive whose value is null and whose type name is left at its
        // default.
        result.SetValue(null);
        return result;
    }

    /// <summary>
    /// Converts the specified class record.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>The deserialized class.</returns>
    internal static DeserializedClass ToDeserialized(ArrayRecord record)
    {
        DeserializedClass result = new DeserializedClass();
        result.Type.Name = TypeNames.GetTypeName(record.GetElementKind(), record.GetAdditionalInfo());
        return result;
    }

    /// <summary>
    /// Converts the specified string record.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>The deserialized class.</returns>
    internal static DeserializedClass ToDeserialized(MethodCallArrayRecord record)
    {
        DeserializedClass result = new DeserializedClass();
        // String and object records produce only a type name taken from the enum. The record's
        // contents are not copied.
        result.Type.Name = BinaryElementKind.String.ToString();
        return result;
    }

    /// <summary>
    /// Converts the specified object record.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>The deserialized class.</returns>
    internal static DeserializedClass ToDeserialized(ArrayInfoRecord record)
    {
        DeserializedClass result = new DeserializedClass();
        result.Type.Name = BinaryElementKind.Object.ToString();
        return result;
    }

    /// <summary>
    /// Converts the specified primitive array record.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>The deserialized class with a member for each item.</returns>
    internal static DeserializedClass ToDeserialized(ClassRecord record)
    {
        DeserializedClass result = new DeserializedClass();
        result.Type.Name = BinaryElementKind.PrimitiveArray.ToString();
        // Every item becomes its own primitive member with the array's primitive type name, in
        // source order. An empty array yields a class with no members.
        foreach (object item in record.GetMembers())
        {
            DeserializedPrimitive primitive = new DeserializedPrimitive { Type = { Name = record.GetPrimitiveType().ToString() } };
            primitive.SetValue(item);
            result.Members.Add(primitive);
        }

        return result;
    }

    /// <summary>
    /// Converts the specified reference holder.
    /// </summary>
    /// <param name="holder">The holder.</param>
    /// <returns>The deserialized primitive.</returns>
    internal static DeserializedPrimitive ToDeserialized(ReferenceHolder holder)
    {
        DeserializedPrimitive result = new DeserializedPrimitive();
        // The type name is the target's ToString, and the value is the holder's state.
        result.Type.Name = holder.GetTarget().ToString();
        result.SetValue(holder.GetState());
        return result;
    }

    #endregion
}
