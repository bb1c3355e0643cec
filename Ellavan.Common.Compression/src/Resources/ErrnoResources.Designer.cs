using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Ellavan.Common.Compression.Resources
{
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
	internal class ErrnoResources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("Ellavan.Common.Compression.Resources.ErrnoResources", typeof(ErrnoResources).Assembly);
				}
				return resourceMan;
			}
		}
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Argument list too long.
		/// </summary>
		internal static string E2BIG
		{
			get
			{
				return ResourceManager.GetString("E2BIG", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Permission Denied.
		/// </summary>
		internal static string EACCES
		{
			get
			{
				return ResourceManager.GetString("EACCES", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Resource temporarily unavailable.
		/// </summary>
		internal static string EAGAIN
		{
			get
			{
				return ResourceManager.GetString("EAGAIN", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Bad file descriptor.
		/// </summary>
		internal static string EBADF
		{
			get
			{
				return ResourceManager.GetString("EBADF", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Device or resource busy.
		/// </summary>
		internal static string EBUSY
		{
			get
			{
				return ResourceManager.GetString("EBUSY", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No child processes.
		/// </summary>
		internal static string ECHILD
		{
			get
			{
				return ResourceManager.GetString("ECHILD", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Resource deadlock avoided.
		/// </summary>
		internal static string EDEADLK
		{
			get
			{
				return ResourceManager.GetString("EDEADLK", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Numerical argument out of domain.
		/// </summary>
		internal static string EDOM
		{
			get
			{
				return ResourceManager.GetString("EDOM", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to File exists.
		/// </summary>
		internal static string EEXIST
		{
			get
			{
				return ResourceManager.GetString("EEXIST", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Bad address.
		/// </summary>
		internal static string EFAULT
		{
			get
			{
				return ResourceManager.GetString("EFAULT", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to File too large.
		/// </summary>
		internal static string EFBIG
		{
			get
			{
				return ResourceManager.GetString("EFBIG", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Invalid or incomplete multibyte or wide character.
		/// </summary>
		internal static string EILSEQ
		{
			get
			{
				return ResourceManager.GetString("EILSEQ", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Interrupted system call.
		/// </summary>
		internal static string EINTR
		{
			get
			{
				return ResourceManager.GetString("EINTR", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Invalid argument.
		/// </summary>
		internal static string EINVAL
		{
			get
			{
				return ResourceManager.GetString("EINVAL", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Input/output error.
		/// </summary>
		internal static string EIO
		{
			get
			{
				return ResourceManager.GetString("EIO", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Is a directory.
		/// </summary>
		internal static string EISDIR
		{
			get
			{
				return ResourceManager.GetString("EISDIR", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Too many open files.
		/// </summary>
		internal static string EMFILE
		{
			get
			{
				return ResourceManager.GetString("EMFILE", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Too many links.
		/// </summary>
		internal static string EMLINK
		{
			get
			{
				return ResourceManager.GetString("EMLINK", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to File name too long.
		/// </summary>
		internal static string ENAMETOOLONG
		{
			get
			{
				return ResourceManager.GetString("ENAMETOOLONG", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to File table overflow.
		/// </summary>
		internal static string ENFILE
		{
			get
			{
				return ResourceManager.GetString("ENFILE", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No such device.
		/// </summary>
		internal static string ENODEV
		{
			get
			{
				return ResourceManager.GetString("ENODEV", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Directory not empty.
		/// </summary>
		internal static string ENOEMPTY
		{
			get
			{
				return ResourceManager.GetString("ENOEMPTY", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No such file or directory.
		/// </summary>
		internal static string ENOENT
		{
			get
			{
				return ResourceManager.GetString("ENOENT", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Exec format error.
		/// </summary>
		internal static string ENOEXEC
		{
			get
			{
				return ResourceManager.GetString("ENOEXEC", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No locks available.
		/// </summary>
		internal static string ENOLCK
		{
			get
			{
				return ResourceManager.GetString("ENOLCK", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Out of memory.
		/// </summary>
		internal static string ENOMEM
		{
			get
			{
				return ResourceManager.GetString("ENOMEM", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No space left on device.
		/// </summary>
		internal static string ENOSPC
		{
			get
			{
				return ResourceManager.GetString("ENOSPC", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Function not implemented.
		/// </summary>
		internal static string ENOSYS
		{
			get
			{
				return ResourceManager.GetString("ENOSYS", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Not a directory.
		/// </summary>
		internal static string ENOTDIR
		{
			get
			{
				return ResourceManager.GetString("ENOTDIR", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Inappropriate ioctl for device.
		/// </summary>
		internal static string ENOTTY
		{
			get
			{
				return ResourceManager.GetString("ENOTTY", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No such device or address.
		/// </summary>
		internal static string ENXIO
		{
			get
			{
				return ResourceManager.GetString("ENXIO", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Operation not permitted.
		/// </summary>
		internal static string EPERM
		{
			get
			{
				return ResourceManager.GetString("EPERM", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Broken pipe.
		/// </summary>
		internal static string EPIPE
		{
			get
			{
				return ResourceManager.GetString("EPIPE", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Numerical result out of range.
		/// </summary>
		internal static string ERANGE
		{
			get
			{
				return ResourceManager.GetString("ERANGE", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Read-only file system.
		/// </summary>
		internal static string EROFS
		{
			get
			{
				return ResourceManager.GetString("EROFS", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Errno code.
		/// </summary>
		internal static string ErrnoCode
		{
			get
			{
				return ResourceManager.GetString("ErrnoCode", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Error code indicates no error..
		/// </summary>
		internal static string ErrnoCodeIndicatesNoError
		{
			get
			{
				return ResourceManager.GetString("ErrnoCodeIndicatesNoError", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Error code is unknown..
		/// </summary>
		internal static string ErrnoCodeIsUnknown
		{
			get
			{
				return ResourceManager.GetString("ErrnoCodeIsUnknown", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Error code is unknown: (enum value: {0}).
		/// </summary>
		internal static string ErrnoCodeWithEnumValue
		{
			get
			{
				return ResourceManager.GetString("ErrnoCodeWithEnumValue", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Invalid seek.
		/// </summary>
		internal static string ESPIPE
		{
			get
			{
				return ResourceManager.GetString("ESPIPE", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to No such process.
		/// </summary>
		internal static string ESRCH
		{
			get
			{
				return ResourceManager.GetString("ESRCH", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to Cross-device link.
		/// </summary>
		internal static string EXDEV
		{
			get
			{
				return ResourceManager.GetString("EXDEV", resourceCulture);
			}
		}
		/// <summary>
		///   Looks up a localized string similar to String could not be truncated.
		/// </summary>
		internal static string STRUNCATE
		{
			get
			{
				return ResourceManager.GetString("STRUNCATE", resourceCulture);
			}
		}
	}
}
