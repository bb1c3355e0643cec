/// <summary>
/// Builds the native input and output buffers for an access check and reads its results back.
/// </summary>
internal static class EffectiveAccessInterop
{
    /// <summary>
    /// Each entry points at its own native GUID, so those GUID buffers must outlive the list; the
    /// holder keeps every handle alive together.
    /// </summary>
    internal static global::NativeHandleHolder<global::AccessRequest> BuildObjectTypeList(global::Ellavan.Common.EffectiveAccess.EffectiveAccessRequest request)
    {
        global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle> handles = new global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle>();
        global::System.Collections.Generic.List<global::ObjectTypeListEntry> entries = new global::System.Collections.Generic.List<global::ObjectTypeListEntry>();
        foreach (global::Ellavan.Common.EffectiveAccess.ObjectType objectType in request.Entries)
        {
            global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle item = global::NativeMemoryMarshaller.StructToGlobalHandle<global::System.Guid>(objectType.ObjectId);
            entries.Add(new global::ObjectTypeListEntry
            {
                Level = objectType.Level,
                Reserved = 0,
                ObjectType = item.DangerousGetHandle()
            });
            handles.Add(item);
        }

        // With no entries the list handle is null, and the next line would then throw a
        // NullReferenceException.
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle listHandle = global::NativeMemoryMarshaller.ArrayToGlobalHandle<global::ObjectTypeListEntry>(entries.ToArray());
        handles.Add(listHandle);
        return new global::NativeHandleHolder<global::AccessRequest>(new global::AccessRequest
        {
            // MaximumAllowed asks for every right the descriptor grants rather than testing one
            // fixed mask.
            DesiredAccess = global::Ellavan.Common.EffectiveAccess.AccessMask.MaximumAllowed,
            PrincipalSelfSid = global::System.IntPtr.Zero,
            ObjectTypeList = listHandle.DangerousGetHandle(),
            ObjectTypeListLength = (uint)request.Entries.Count,
            OptionalArguments = global::System.IntPtr.Zero
        }, handles);
    }

    /// <summary>
    /// Allocates three parallel arrays of 4-byte values, one slot per requested object type; 5
    /// entries give 20 bytes each.
    /// </summary>
    internal static global::NativeHandleHolder<global::AccessReply> BuildResultBuffers(global::Ellavan.Common.EffectiveAccess.EffectiveAccessRequest request)
    {
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle grantedAccess = new global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle(4 * request.Entries.Count);
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle saclResults = new global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle(4 * request.Entries.Count);
        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle errors = new global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle(4 * request.Entries.Count);
        global::AccessReply reply = new global::AccessReply
        {
            ResultListLength = (uint)request.Entries.Count,
            GrantedAccessMask = grantedAccess.DangerousGetHandle(),
            SaclEvaluationResults = saclResults.DangerousGetHandle(),
            Error = errors.DangerousGetHandle()
        };
        global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle> handles = new global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle>
        {
            grantedAccess,
            saclResults,
            errors
        };
        return new global::NativeHandleHolder<global::AccessReply>(reply, handles);
    }

    /// <summary>
    /// Results line up by index with request.Entries, so the request must not change between the
    /// check and this read.
    /// </summary>
    internal static global::Ellavan.Common.EffectiveAccess.EffectiveAccessResponse ReadEffectiveAccess(global::Ellavan.Common.EffectiveAccess.EffectiveAccessRequest request, global::AccessReply reply)
    {
        // A count mismatch would read past the native result arrays, so it is rejected first.
        if (request.Entries.Count != reply.ResultListLength)
        {
            throw new global::System.ArgumentException("The number of entries in the effective access request does not match the expected number of effective access results.");
        }

        global::Ellavan.Common.EffectiveAccess.EffectiveAccessResponse result = new global::Ellavan.Common.EffectiveAccess.EffectiveAccessResponse();
        int size = global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(int));
        for (int index = 0; index < reply.ResultListLength; index++)
        {
            // Slot addresses are base + 4 * index, matching the 4-byte stride of
            // BuildResultBuffers.
            global::System.IntPtr itemStruct64 = new global::System.IntPtr(reply.GrantedAccessMask.ToInt64() + size * index);
            global::System.IntPtr itemStruct65 = new global::System.IntPtr(reply.Error.ToInt64() + size * index);
            // The entry is copied field by field, so the response does not share the request's
            // ObjectType instance.
            global::Ellavan.Common.EffectiveAccess.ObjectTypeEffectiveAccess objectTypeEffectiveAccess = default(global::Ellavan.Common.EffectiveAccess.ObjectTypeEffectiveAccess);
            global::Ellavan.Common.EffectiveAccess.ObjectType objectType = default(global::Ellavan.Common.EffectiveAccess.ObjectType);
            global::Ellavan.Common.EffectiveAccess.ObjectType objectType2 = request.Entries[index];
            objectType.ObjectId = objectType2.ObjectId;
            objectType2 = request.Entries[index];
            objectType.Level = objectType2.Level;
            objectTypeEffectiveAccess.SetObjectType(objectType);
            objectTypeEffectiveAccess.SetGrantedAccessMask(ReadAccessMask(itemStruct64));
            objectTypeEffectiveAccess.SetError(global::System.Runtime.InteropServices.Marshal.ReadInt32(itemStruct65));
            result.Entries.Add(objectTypeEffectiveAccess);
        }

        return result;
    }

    private static int ReadAccessMask(global::System.IntPtr pointer)
    {
        return global::System.Runtime.InteropServices.Marshal.ReadInt32(pointer);
    }
}
