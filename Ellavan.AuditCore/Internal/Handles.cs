// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
// Handles passed to the product's native components (InteropAPI.dll, which is not part of this
// build): the callers' own P/Invoke calls fail here with DllNotFoundException, and so do the
// native entry points below, so no valid native handle ever reaches these classes.
using System;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal
{
    /// <summary>Handle of a native component.</summary>
    public class ComponentBaseHandle : SafeHandle
    {
        public ComponentBaseHandle()
            : base(IntPtr.Zero, true)
        {
        }

        public ComponentBaseHandle(IntPtr handle, bool ownsHandle)
            : base(IntPtr.Zero, ownsHandle)
        {
            SetHandle(handle);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>Another handle to the same component, disposed on its own.</summary>
        public ComponentBaseHandle Duplicate()
        {
            if (IsClosed) throw new ObjectDisposedException(GetType().Name);
            return new ComponentBaseHandle(handle, false);
        }

        public ComponentBaseHandle QueryInterface(Guid interfaceId)
        {
            throw ComponentsLib.NotAvailable();
        }

        protected override bool ReleaseHandle()
        {
            // Only native code could have made a valid handle; with none loaded there is nothing to release.
            return true;
        }
    }

    /// <summary>Initialization of the native components library, released on Dispose.</summary>
    public sealed class CompLibInitHandle : ComponentBaseHandle
    {
    }

    /// <summary>Entry points of the native components library.</summary>
    public static class ComponentsLib
    {
        public static CompLibInitHandle Initialize()
        {
            throw NotAvailable();
        }

        public static ComponentBaseHandle GetNamedInstance(string name, Guid interfaceId)
        {
            throw NotAvailable();
        }

        internal static Exception NotAvailable()
        {
            return new DllNotFoundException("InteropAPI.dll: the product's native components are not part of this build.");
        }
    }

    /// <summary>
    /// Handle of a node passed to native code. NodeUtils.GetHandle makes one for a managed node
    /// (a GCHandle, freed on Dispose); ACNodeFactory.MakeNodeWrap turns it back into the node.
    /// </summary>
    public sealed class ACNodeHandle : SafeHandle
    {
        private readonly bool managed;

        public ACNodeHandle()
            : base(IntPtr.Zero, true)
        {
        }

        internal ACNodeHandle(IACNode node)
            : base(IntPtr.Zero, true)
        {
            managed = true;
            SetHandle(GCHandle.ToIntPtr(GCHandle.Alloc(node)));
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        internal IACNode Node
        {
            get
            {
                if (IsClosed || IsInvalid || !managed) throw new ArgumentException("The handle holds no node.");
                return (IACNode)GCHandle.FromIntPtr(handle).Target;
            }
        }

        protected override bool ReleaseHandle()
        {
            if (managed)
                GCHandle.FromIntPtr(handle).Free();
            return true;
        }
    }

    public static class NodeUtils
    {
        /// <summary>A handle to the node for a native call; it is released when collected or disposed.</summary>
        public static ACNodeHandle GetHandle(IACNode node)
        {
            return node == null ? new ACNodeHandle() : new ACNodeHandle(node);
        }
    }
}
