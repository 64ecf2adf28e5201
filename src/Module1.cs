/*
 * Lets native code reach managed connector objects by storing GCHandles inside native structs, and
 * supplies helpers for native wide strings, a string-keyed tree map, and module startup and
 * shutdown. Each *Root struct keeps a GCHandle in its first 32-bit slot; its construct, copy,
 * assign, get and destroy helpers manage that handle, and the adapters read connectors through
 * them. The string helpers work on a layout with the buffer or inline characters at offset 0,
 * length at 16 and capacity at 20, where capacity 7 means inline storage. The tree helpers walk
 * nodes keyed by those strings. Module load sets a failure message before each step and counts app
 * domains, unload runs exit work once, and exit callbacks live in an encoded, growable pointer
 * list guarded by a reference-counted monitor lock.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Threading;
using Taldetix.Connect;

internal partial class Module1
{
  /// <summary>
  /// Set to 1 through Interlocked.Exchange in _ModuleUninitializer_Handler, so unload work runs at
  /// most once until sync_thread_initialized sets it back to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int uninitializedFlag;
  /// <summary>
  /// This and the other Progress.State fields mark init stages; in this file they are written only
  /// by the reset_* methods, each back to NotStarted.
  /// </summary>
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State nativeInitProgress;
  /// <summary>
  /// Cleared by manual_destructor_cleanup.
  /// </summary>
  [FixedAddressValueType]
  internal static bool destructorsRegistered;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State perProcessInitProgress;
  /// <summary>
  /// _ModuleUninitializer_Handler does its work only while this is nonzero; managed_ccctor_cleanup
  /// sets it to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int initializedNative;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State perAppDomainInitProgress;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State vtablesInitProgress;
  /// <summary>
  /// Capacity of the app-domain exit list in 4-byte slots; _initatexit_app_domain starts it at 32,
  /// matching its 128-byte buffer.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  /// <summary>
  /// Start and end of the app-domain exit list, stored in EncodePointer form; equal values mean the
  /// list is empty.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitbegin_app_domain;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitend_app_domain;
  /// <summary>
  /// Pointer form of the GCHandle for the lock object used by enter and exit, or null before one is
  /// set; GetLockHandle turns it back into a GCHandle.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* lockHandle;
  [FixedAddressValueType]
  internal static int lockCount;

  /// <summary>
  /// The exit-list pointers are stored encoded; _atexit_helper decodes them before doing arithmetic
  /// and encodes the results before storing them back.
  /// </summary>
  [DllImport("KERNEL32.dll", ExactSpelling = false, EntryPoint = "DecodePointer", PreserveSig = true)]
  [SecurityCritical]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SuppressUnmanagedCodeSecurity]
  public static unsafe extern void* DecodePointer(void* Ptr);


  [DllImport("MSVCR100.dll", ExactSpelling = false, EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl, PreserveSig = true)]
  [SuppressUnmanagedCodeSecurity]
  [SecurityCritical]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  public static unsafe extern void* _encoded_null();


  [DllImport("KERNEL32.dll", ExactSpelling = false, EntryPoint = "EncodePointer", PreserveSig = true)]
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  public static unsafe extern void* EncodePointer(void* Ptr);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void ProcessUnexpectedException();


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Taldetix.Exception* ConstructException(Taldetix.Exception* p0, Taldetix.Exception* p1);


  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void NativeLog(ushort* p0, int p1, ushort* p2, ushort* p3);


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe ushort* PathFindExtensionW(ushort* p0);


  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void NativeLogOther(ushort* p0, int p1, ushort* p2, ushort* p3);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint wcslen(ushort* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void ThrowLengthError(sbyte* p0);


  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, EntryPoint = "malloc", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* @new(uint p0);


  /// <summary>
  /// Both overloads bind to one native name and differ only in argument: a C-string pointer or
  /// another exception to copy from.
  /// </summary>
  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe std.exception* ConstructStdException(std.exception* p0, sbyte** p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  internal static extern unsafe std.exception* ConstructStdException(std.exception* p0, std.exception* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern int __CxxQueryExceptionSize();


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __CxxDetectRethrow(void* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);


  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* memcpy(void* p0, void* p1, uint p2);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void ThrowOutOfRange(sbyte* p0);


  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);


  /// <summary>
  /// DeleteArray and delete both bind to free; this file releases tree nodes and heap string
  /// buffers through delete.
  /// </summary>
  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, EntryPoint = "free", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DeleteArray(void* p0);


  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, EntryPoint = "free", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void delete(void* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyStdException(std.exception* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* LocalFree(void* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyConnectorConfigurationPage(ConnectorConfigurationPage* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyConnector(Connector* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyConnectorConfigurationPages(ConnectorConfigurationPages* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyRepositoryImpl(RepositoryImpl* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyArtifact(Artifact* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyArtifactImpl(ArtifactImpl* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyArtifacts(Artifacts* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Taldetix.Com.ComException* ConstructComException(Taldetix.Com.ComException* p0, ushort* p1, int p2, ushort* p3);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Repository* ConstructRepository(Repository* p0);


  /// <summary>
  /// Bound to ConstructRepositoryCopy, so this overload copies p1 into p0, while the other
  /// ConstructRepository overloads bind to the plain name.
  /// </summary>
  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, EntryPoint = "ConstructRepositoryCopy", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Repository* ConstructRepository(Repository* p0, Repository* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyRepository(Repository* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Repository* ConstructRepository(Repository* p0, RepositoryImpl* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Repository* AssignRepository(Repository* p0, Repository* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Taldetix.System.IO.FileNotFoundException* ConstructFileNotFoundException(Taldetix.System.IO.FileNotFoundException* p0, ushort* p1, ushort* p2);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Taldetix.ArgumentException* ConstructArgumentException(Taldetix.ArgumentException* p0, ushort* p1, ushort* p2);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Artifact* ConstructArtifact(Artifact* p0, ArtifactImpl* p1);


  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void DestroyFunctionScopeLogger(Taldetix.Logging.FunctionScopeLogger* p0);


  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe Taldetix.Logging.FunctionScopeLogger* ConstructFunctionScopeLogger(Taldetix.Logging.FunctionScopeLogger* p0, ushort* p1, int p2, ushort* p3, ushort* p4);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Taldetix.Exception* ConstructException(Taldetix.Exception* p0, ushort* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int SystemTimeToVariantTime(_SYSTEMTIME* p0, double* p1);


  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* memset(void* p0, int p1, uint p2);


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int VariantTimeToSystemTime(double p0, _SYSTEMTIME* p1);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe ConnectorConfigurationPages* ConstructConnectorConfigurationPages(ConnectorConfigurationPages* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe Taldetix.ArgumentNullException* ConstructArgumentNullException(Taldetix.ArgumentNullException* p0, ushort* p1, ushort* p2);


  [DllImport("connectornative", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe ConnectorConfigurationPage* ConstructConnectorConfigurationPage(ConnectorConfigurationPage* p0);


  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* _getFiberPtrId();


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _amsg_exit(int p0);


  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();


  [DllImport("connectornative", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void Sleep(uint p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _cexit();


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);


  [DllImport("connectornative", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void terminate();


  /// <summary>
  /// Measures the NUL-terminated _Ptr with wcslen and appends that many characters, so _Ptr must
  /// point to a terminated array.
  /// </summary>
  internal static unsafe std.wstring* AppendChars(std.wstring* self, ushort* _Ptr)
  {
    uint length;
    length = wcslen(_Ptr);
    return Append(self, _Ptr, length);
  }

  /// <summary>
  /// Calls Grow only when the current length fits in _Newcap and the capacity is not already
  /// _Newcap; a request below the length does nothing.
  /// </summary>
  internal static unsafe void Reserve(std.wstring* self, uint _Newcap)
  {
    uint savedSize;
    uint size;
    // The length sits at offset 16 and the capacity at offset 20 of the string.
    size = (uint)*(int*)((nint)self + 16);
    if (size <= _Newcap && *(int*)((nint)self + 20) != (int)_Newcap)
    {
      // The length read before Grow is written back once Grow reports success, with a terminator
      // at that index; for example, length 3 reserved to 20 ends with length 3 and a 0 at index 3.
      savedSize = size;
      if (Grow(self, _Newcap, true))
      {
        *(int*)((nint)self + 16) = (int)savedSize;
        Chars(self)[savedSize] = 0;
      }
    }
  }

  /// <summary>
  /// Assigns _Count characters of _Right starting at _Roff into uninitialized memory; the allocator
  /// argument is not read.
  /// </summary>
  internal static unsafe std.wstring* ConstructString(std.wstring* self, std.wstring* _Right, uint _Roff, uint _Count, std.wstring_allocator* _Al)
  {
    // _Built false: the memory holds no owned buffer yet, so Tidy must not free whatever pointer
    // bits it happens to contain.
    Tidy(self, false, 0u);
    Assign(self, _Right, _Roff, _Count);
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool StringEqualsChars(std.wstring* _Left, ushort* _Right)
  {
    return CompareChars(_Left, _Right) == 0;
  }

  /// <summary>
  /// Compares the whole string, from index 0 to its stored length, against the first wcslen(_Ptr)
  /// characters of _Ptr; the sign of the result gives the order.
  /// </summary>
  internal static unsafe int CompareChars(std.wstring* self, ushort* _Ptr)
  {
    uint length;
    length = wcslen(_Ptr);
    return Compare(self, 0u, (uint)*(int*)((nint)self + 16), _Ptr, length);
  }

  /// <summary>
  /// Walks _N UTF-16 units and returns at the first difference: -1 when the unit in _S1 is smaller
  /// as an unsigned value, otherwise 1. 'a' (0x61) against 'b' (0x62) gives -1; an _N of 0 returns
  /// 0 without reading memory.
  /// </summary>
  internal static unsafe int wmemcmp(ushort* _S1, ushort* _S2, uint _N)
  {
    while (0u < _N)
    {
      if (*_S1 != *_S2)
      {
        int result;
        result = -1;
        // Equal units were excluded above, so >= here means strictly greater and turns the result
        // into 1.
        if ((uint)*_S1 >= (uint)*_S2)
        {
          result = -result;
        }
        return result;
      }
      _S1 = _S1 + 1;
      _S2 = _S2 + 1;
      _N = _N - 1u;
    }
    return 0;
  }

  /// <summary>
  /// Produces an empty string in the inline buffer: length 0, capacity 7 and a terminator at index
  /// 0.
  /// </summary>
  internal static unsafe std.wstring* ConstructString(std.wstring* self)
  {
    Tidy(self, false, 0u);
    return self;
  }

  /// <summary>
  /// Moves _Right's contents into self and leaves _Right empty; assigning a string to itself
  /// changes nothing.
  /// </summary>
  internal static unsafe std.wstring* MoveAssign(std.wstring* self, std.wstring* _Right)
  {
    if (self != _Right)
    {
      // Frees any heap buffer self holds before it takes over _Right's contents.
      Tidy(self, true, 0u);
      // Capacity 7 or less means _Right's characters are inline, so they are copied as length*2
      // bytes plus 2 for the terminator (length 3 copies 8 bytes). Otherwise the heap pointer
      // moves to self and _Right's slot is zeroed, so _Right no longer owns it.
      if (7u >= (uint)(*(int*)((nint)_Right + 20)))
      {
        memmove(self, _Right, (uint)*(int*)((nint)_Right + 16) * 2 + 2u);
      }
      else
      {
        *(int*)self = *(int*)_Right;
        *(int*)_Right = 0;
      }
      *(int*)((nint)self + 16) = *(int*)((nint)_Right + 16);
      *(int*)((nint)self + 20) = *(int*)((nint)_Right + 20);
      // Resets _Right to an empty inline string; _Built is false so the buffer now owned by self
      // is not freed.
      Tidy(_Right, false, 0u);
    }
    return self;
  }

  [SpecialName]
  internal static unsafe std.wstring* ConstructString(std.wstring* self, std.wstring* _Right)
  {
    // A count of uint.MaxValue takes everything from offset 0 to the end of _Right.
    Tidy(self, false, 0u);
    Assign(self, _Right, 0u, uint.MaxValue);
    return self;
  }

  /// <summary>
  /// Builds from a NUL-terminated array; AssignChars takes its length from wcslen.
  /// </summary>
  internal static unsafe std.wstring* ConstructString(std.wstring* self, ushort* _Ptr)
  {
    Tidy(self, false, 0u);
    AssignChars(self, _Ptr);
    return self;
  }

  /// <summary>
  /// Reports whether _Ptr falls within the current characters, the byte range from Chars up to
  /// Chars plus length*2. With length 4 at address 1000, addresses 1000 to 1007 count; null is
  /// never inside.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool Inside(std.wstring* self, ushort* _Ptr)
  {
    if (_Ptr != null && (nuint)_Ptr >= (nuint)Chars(self) && (nuint)((nint)Chars(self) + *(int*)((nint)self + 16) * 2) > (nuint)_Ptr)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Replaces the contents with the first wcslen(_Ptr) characters of _Ptr.
  /// </summary>
  internal static unsafe std.wstring* AssignChars(std.wstring* self, ushort* _Ptr)
  {
    uint length;
    length = wcslen(_Ptr);
    return Assign(self, _Ptr, length);
  }

  /// <summary>
  /// Frees a heap buffer if one is in use and leaves an empty inline string behind.
  /// </summary>
  internal static unsafe void Destroy(std.wstring* self)
  {
    Tidy(self, true, 0u);
  }

  /// <summary>
  /// Puts the string back on inline storage: capacity 7, length _Newsize, and a terminator at index
  /// _Newsize. When _Built is true and the capacity exceeds 7, the heap buffer is the pointer at
  /// offset 0, and its first _Newsize characters are copied inline before it is freed. Every caller
  /// in this file passes 0.
  /// </summary>
  internal static unsafe void Tidy(std.wstring* self, [MarshalAs(UnmanagedType.U1)] bool _Built, uint _Newsize)
  {
    ushort* buffer;
    if (_Built && 7u < (uint)(*(int*)((nint)self + 20)))
    {
      // Read before the copy, because the copy writes over the very slot that holds this pointer.
      buffer = (ushort*)*(int*)self;
      if (0u < _Newsize)
      {
        memcpy(self, buffer, _Newsize << 1);
      }
      delete(buffer);
    }
    *(int*)((nint)self + 20) = 7;
    *(int*)((nint)self + 16) = (int)_Newsize;
    Chars(self)[_Newsize] = 0;
  }

  /// <summary>
  /// Counts are in characters and &lt;&lt;1 turns them into bytes, so 5 characters copy 10 bytes.
  /// memcpy needs non-overlapping ranges; MoveChars uses memmove, which allows overlap.
  /// </summary>
  internal static unsafe ushort* CopyChars(ushort* _First1, ushort* _First2, uint _Count)
  {
    return (ushort*)memcpy(_First1, _First2, _Count << 1);
  }

  internal static unsafe ushort* MoveChars(ushort* _First1, ushort* _First2, uint _Count)
  {
    return (ushort*)memmove(_First1, _First2, _Count << 1);
  }

  /// <summary>
  /// Hands DestroyRepositoryMap to _atexit_m, which keeps the repository map's teardown for exit
  /// time.
  /// </summary>
  internal static unsafe void RegisterCleanup()
  {
    _atexit_m(&DestroyRepositoryMap);
  }

  /// <summary>
  /// Destroys the map through its underlying tree; the cast works because the tree sits at the
  /// start of the map.
  /// </summary>
  internal static unsafe void DestroyMap(std.map* self)
  {
    DestroyTree((std._Tree*)self);
  }

  /// <summary>
  /// Tests whether the connector held 20 bytes into the adapter implements IConfigurable by
  /// attempting the cast; InvalidCastException gives false. A null target passes an interface cast,
  /// so it gives true.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsConfigurable(ConnectorNetAdapter* self)
  {
    try
    {
      _ = (IConfigurable)GetConnector((ConnectorRoot*)((nint)self + 20));
      return true;
    }
    catch (InvalidCastException)
    {
    }
    return false;
  }

  /// <summary>
  /// Passes the parent window handle as a 64-bit value; a connector that does not implement
  /// IConfigurable is skipped without an error.
  /// </summary>
  internal static unsafe void Configure(ConnectorNetAdapter* self, HWND__* hParentWnd)
  {
    try
    {
      ((IConfigurable)GetConnector((ConnectorRoot*)((nint)self + 20))).Configure((long)hParentWnd);
    }
    catch (InvalidCastException)
    {
    }
  }

  /// <summary>
  /// The end iterator is the head node, read from offset 4 of the tree.
  /// </summary>
  internal static unsafe std._Tree_iterator* End(std._Tree* self, std._Tree_iterator* result)
  {
    *(int*)result = *(int*)((nint)self + 4);
    return result;
  }

  /// <summary>
  /// Allocates a normal GCHandle that keeps connector reachable for native code, and stores the
  /// handle's value in the root's first 32-bit slot.
  /// </summary>
  internal static unsafe ConnectorRoot* ConstructConnectorRoot(ConnectorRoot* self, IConnector connector)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(connector));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  /// <summary>
  /// Copying allocates a second handle to the same target, so each root owns its own handle and
  /// frees it on its own.
  /// </summary>
  [SpecialName]
  internal static unsafe ConnectorRoot* ConstructConnectorRoot(ConnectorRoot* self, ConnectorRoot* other)
  {
    IntPtr handle;
    GCHandle source;
    handle = new IntPtr(*(int*)other);
    source = (GCHandle)handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  /// <summary>
  /// Each root must be destroyed exactly once: the slot is left at 0, and converting 0 back to a
  /// GCHandle throws InvalidOperationException.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void DestroyConnectorRoot(ConnectorRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  /// <summary>
  /// Points the existing handle at a new target instead of allocating another, so the number of
  /// live handles does not change.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ConnectorRoot* AssignConnectorRoot(ConnectorRoot* self, IConnector connector)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Target = connector;
    return self;
  }

  /// <summary>
  /// GetConnector and ConnectorFromRoot read the handle the same way; the cast throws
  /// InvalidCastException if the target is not an IConnector, and a null target comes back as null.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe IConnector GetConnector(ConnectorRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IConnector)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe IConnector ConnectorFromRoot(ConnectorRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IConnector)gcHandle.Target;
  }

  /// <summary>
  /// Uses the same handle scheme as ConnectorRoot, holding an AppDomain instead.
  /// </summary>
  internal static unsafe AppDomainRoot* ConstructAppDomainRoot(AppDomainRoot* self, AppDomain domain)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(domain));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [SpecialName]
  internal static unsafe AppDomainRoot* ConstructAppDomainRoot(AppDomainRoot* self, AppDomainRoot* other)
  {
    IntPtr handle;
    GCHandle source;
    handle = new IntPtr(*(int*)other);
    source = (GCHandle)handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void DestroyAppDomainRoot(AppDomainRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [SecuritySafeCritical]
  internal static unsafe AppDomain GetAppDomain(AppDomainRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (AppDomain)gcHandle.Target;
  }

  /// <summary>
  /// Two iterators are equal when they hold the same node pointer.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IteratorEquals(std._Tree_const_iterator* self, std._Tree_const_iterator* _Right)
  {
    return *(int*)self == *(int*)_Right;
  }

  internal static unsafe void DestroyPair(std.pair* self)
  {
    DestroyPairBase((std._Pair_base*)self);
  }

  /// <summary>
  /// Frees the subtree under _Rootnode: right children through recursion and the left spine through
  /// the loop, so recursion depth follows right links only. Each node's pair is destroyed before
  /// the node is freed, and the walk stops at a node whose nil byte, at offset 49, is set.
  /// </summary>
  internal static unsafe void EraseSubtree(std._Tree* self, std._Tree_nod._Node* _Rootnode)
  {
    std._Tree_nod._Node* next;
    next = _Rootnode;
    if (*(sbyte*)((nint)_Rootnode + 49) == 0)
    {
      do
      {
        EraseSubtree(self, *(std._Tree_nod._Node**)((nint)next + 8));
        // The left link is saved before the node is freed, since it cannot be read afterwards.
        next = *(std._Tree_nod._Node**)next;
        DestroyPairDeleting((std.pair*)((nint)_Rootnode + 12), 0u);
        delete(_Rootnode);
        _Rootnode = next;
      } while (*(sbyte*)((nint)next + 49) == 0);
    }
  }

  /// <summary>
  /// Node links sit at offsets 0 (left), 4 (parent) and 8 (right); RightmostLink and RootLink
  /// return the addresses of the head node's right and parent slots.
  /// </summary>
  internal static unsafe std._Tree_nod._Node** RightmostLink(std._Tree* self)
  {
    return (std._Tree_nod._Node**)(*(int*)((nint)self + 4) + 8);
  }

  internal static unsafe std._Tree_nod._Node** RootLink(std._Tree* self)
  {
    return (std._Tree_nod._Node**)(*(int*)((nint)self + 4) + 4);
  }

  /// <summary>
  /// Frees the head node that ConstructTreeValue allocated.
  /// </summary>
  internal static unsafe void FreeHead(std._Tree_val* self)
  {
    delete((void*)*(int*)((nint)self + 4));
  }

  /// <summary>
  /// A node's value pair starts at offset 12, and the key string is the pair's first member, so
  /// both live at that offset.
  /// </summary>
  internal static unsafe std.wstring* Key(std._Tree_nod._Node* _Pnode)
  {
    return (std.wstring*)((nint)_Pnode + 12);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool KeyLess(std.less* self, std.wstring* _Left, std.wstring* _Right)
  {
    return StringLess(_Left, _Right);
  }

  /// <summary>
  /// Only the node pointer is stored; _Plist is not read.
  /// </summary>
  internal static unsafe std._Tree_iterator* ConstructIterator(std._Tree_iterator* self, std._Tree_nod._Node* _Pnode, std._Tree_val* _Plist)
  {
    *(int*)self = (int)_Pnode;
    return self;
  }

  internal static unsafe std._Tree_nod._Node* IteratorNode(std._Tree_unchecked_const_iterator* self)
  {
    return (std._Tree_nod._Node*)*(int*)self;
  }

  internal static unsafe std.pair* ConstructPair(std.pair* self, std.wstring* _Val1, Repository* _Val2)
  {
    ConstructPairBase((std._Pair_base*)self, _Val1, _Val2);
    return self;
  }

  /// <summary>
  /// Creates an empty tree: element count 0 at offset 8 and a head node whose left, parent and
  /// right links all point to itself, with color byte 1 and nil byte 1. The comparator copy and the
  /// allocator are not kept.
  /// </summary>
  internal static unsafe std._Tree_val* ConstructTreeValue(std._Tree_val* self, std.less* _Parg, std.pair_allocator* _Al)
  {
    std._Tree_nod._Node* head;
    std.less comparator;
    comparator = *_Parg;
    *(int*)((nint)self + 8) = 0;
    head = AllocateNodes(1u, 0);
    *(int*)((nint)self + 4) = (int)head;
    *(int*)head = (int)head;
    *(int*)((nint)head + 4) = (int)head;
    *(int*)((nint)head + 8) = (int)head;
    *(sbyte*)((nint)head + 48) = 1;
    *(sbyte*)((nint)head + 49) = 1;
    return self;
  }

  /// <summary>
  /// Returns the address of the nil flag so callers can read or set it; Color does the same for
  /// offset 48.
  /// </summary>
  internal static unsafe sbyte* IsNil(std._Tree_nod._Node* _Pnode)
  {
    return (sbyte*)((nint)_Pnode + 49);
  }

  internal static unsafe std._Tree_nod._Node** Left(std._Tree_nod._Node* _Pnode)
  {
    return (std._Tree_nod._Node**)_Pnode;
  }

  internal static unsafe std._Tree_nod._Node** Parent(std._Tree_nod._Node* _Pnode)
  {
    return (std._Tree_nod._Node**)((nint)_Pnode + 4);
  }

  internal static unsafe std._Tree_nod._Node** Right(std._Tree_nod._Node* _Pnode)
  {
    return (std._Tree_nod._Node**)((nint)_Pnode + 8);
  }

  internal static unsafe std.pair* NodeValue(std._Tree_nod._Node* _Pnode)
  {
    return (std.pair*)((nint)_Pnode + 12);
  }

  /// <summary>
  /// Frees one node; the count argument is ignored.
  /// </summary>
  internal static unsafe void DeallocateNode(std.node_allocator* self, std._Tree_nod._Node* _Ptr, uint __unnamed001)
  {
    delete(_Ptr);
  }

  internal static unsafe sbyte* Color(std._Tree_nod._Node* _Pnode)
  {
    return (sbyte*)((nint)_Pnode + 48);
  }

  internal static unsafe std._Tree_const_iterator* Increment(std._Tree_const_iterator* self)
  {
    MoveNext((std._Tree_unchecked_const_iterator*)self);
    return self;
  }

  /// <summary>
  /// Builds a node holding a copy of _Val and links it at _Where; result receives the iterator that
  /// InsertNode fills in.
  /// </summary>
  internal static unsafe std._Tree_iterator* InsertAt(std._Tree* self, std._Tree_iterator* result, std._Tree_const_iterator _Where, std.pair* _Val)
  {
    InsertNode(self, result, _Where, BuyNode((std._Tree_val*)self, _Val));
    return result;
  }

  internal static unsafe std.pair* Forward(std.pair* _Val)
  {
    return _Val;
  }

  internal static unsafe void DestroyValue(std.pair_allocator* _Alval, std.pair* _Pdest)
  {
    DestroyPairDeleting(_Pdest, 0u);
  }

  internal static unsafe std.wstring* ValueKey(std.pair* _Val)
  {
    return (std.wstring*)_Val;
  }

  /// <summary>
  /// Keys are ordered by the sign of Compare, so the map sorts its string keys by that comparison.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool StringLess(std.wstring* _Left, std.wstring* _Right)
  {
    return Compare(_Left, _Right) < 0;
  }

  internal static unsafe void SwapBytes(sbyte* _Left, sbyte* _Right)
  {
    sbyte saved;
    saved = *_Left;
    *_Left = *_Right;
    *_Right = saved;
  }

  /// <summary>
  /// Compares all of self against all of _Right, using each string's stored length at offset 16.
  /// </summary>
  internal static unsafe int Compare(std.wstring* self, std.wstring* _Right)
  {
    uint length;
    length = (uint)*(int*)((nint)_Right + 16);
    return Compare(self, 0u, (uint)*(int*)((nint)self + 16), Chars(_Right), length);
  }

  internal static unsafe std._Tree_const_iterator* Decrement(std._Tree_const_iterator* self)
  {
    MovePrevious((std._Tree_unchecked_const_iterator*)self);
    return self;
  }

  internal static unsafe std._Tree_iterator* DecrementIterator(std._Tree_iterator* self)
  {
    MovePrevious((std._Tree_unchecked_const_iterator*)self);
    return self;
  }

  /// <summary>
  /// Bit 0 of flags also frees the pair's memory; the callers in this file pass 0, so they only
  /// destroy its contents.
  /// </summary>
  internal static unsafe void* DestroyPairDeleting(std.pair* self, uint flags)
  {
    DestroyPairBase((std._Pair_base*)self);
    if ((flags & 1u) != 0u)
      delete(self);
    return self;
  }

  /// <summary>
  /// Allocates a node whose three links point at the head node, taken from offset 4 of the tree
  /// value, with color 0 and nil 0; the value area is left unconstructed.
  /// </summary>
  internal static unsafe std._Tree_nod._Node* BuyNode(std._Tree_val* self)
  {
    std._Tree_nod._Node* node;
    node = AllocateNodes(1u, 0);
    *(int*)node = *(int*)((nint)self + 4);
    *(int*)((nint)node + 4) = *(int*)((nint)self + 4);
    *(int*)((nint)node + 8) = *(int*)((nint)self + 4);
    *(sbyte*)((nint)node + 48) = 0;
    *(sbyte*)((nint)node + 49) = 0;
    return node;
  }

  internal static unsafe void ConstructValue(std.pair_allocator* _Alval, std.pair* _Pdest, std.pair* _Src)
  {
    ConstructAt(_Alval, _Pdest, _Src);
  }

  /// <summary>
  /// Copies *_Val into the raw slot _Ptr. If CopyPair throws, constructed is still false in the
  /// finally block and the placement delete runs, which releases nothing. A null _Ptr skips the
  /// copy and counts as success.
  /// </summary>
  internal static unsafe void ConstructAt(std.pair_allocator* self, std.pair* _Ptr, std.pair* _Val)
  {
    std.pair* target;
    bool constructed;
    target = _Ptr;
    constructed = false;
    try
    {
      if (_Ptr != null)
      {
        CopyPair(_Ptr, _Val);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(target, _Ptr);
    }
  }

  /// <summary>
  /// The Repository half of the pair starts 28 bytes after the key string at the pair's start.
  /// </summary>
  internal static unsafe std.pair* CopyPair(std.pair* self, std.pair* _Right)
  {
    ConstructPairBase((std._Pair_base*)self, (std.wstring*)_Right, (Repository*)((nint)_Right + 28));
    return self;
  }

  /// <summary>
  /// Releases nothing; ConstructAt calls it only after a failed copy, and the memory stays with its
  /// caller.
  /// </summary>
  internal static unsafe void delete(void* memory, void* place)
  {
  }

  /// <summary>
  /// Gives false for every artifact adapter.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsArtifactConfigurable(ArtifactNetAdapter* self)
  {
    return false;
  }

  /// <summary>
  /// Same GCHandle scheme as ConnectorRoot, holding an IArtifact; the copy constructor below also
  /// allocates a separate handle.
  /// </summary>
  internal static unsafe ArtifactRoot* ConstructArtifactRoot(ArtifactRoot* self, IArtifact artifact)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(artifact));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [SpecialName]
  internal static unsafe ArtifactRoot* ConstructArtifactRoot(ArtifactRoot* self, ArtifactRoot* other)
  {
    IntPtr handle;
    GCHandle source;
    handle = new IntPtr(*(int*)other);
    source = (GCHandle)handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void DestroyArtifactRoot(ArtifactRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ArtifactRoot* AssignArtifactRoot(ArtifactRoot* self, IArtifact artifact)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Target = artifact;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe IArtifact GetArtifact(ArtifactRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IArtifact)gcHandle.Target;
  }

  /// <summary>
  /// Hands all six date and time parts to SetDateTime; this method checks none of them.
  /// </summary>
  internal static unsafe ATL.COleDateTime* ConstructDateTime(ATL.COleDateTime* self, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
  {
    SetDateTime(self, nYear, nMonth, nDay, nHour, nMin, nSec);
    return self;
  }

  /// <summary>
  /// Same GCHandle scheme, holding the configuration pages collection.
  /// </summary>
  internal static unsafe PagesRoot* ConstructPagesRoot(PagesRoot* self, IConfigurationPages pages)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(pages));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [SpecialName]
  internal static unsafe PagesRoot* ConstructPagesRoot(PagesRoot* self, PagesRoot* other)
  {
    IntPtr handle;
    GCHandle source;
    handle = new IntPtr(*(int*)other);
    source = (GCHandle)handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void DestroyPagesRoot(PagesRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe PagesRoot* AssignPagesRoot(PagesRoot* self, IConfigurationPages pages)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Target = pages;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe IConfigurationPages GetPages(PagesRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IConfigurationPages)gcHandle.Target;
  }

  /// <summary>
  /// Holds the repository through a normal GCHandle in the first slot, read back by GetRepository
  /// and freed by DestroyRepositoryRoot.
  /// </summary>
  internal static unsafe RepositoryRoot* ConstructRepositoryRoot(RepositoryRoot* self, IRepository repository)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(repository));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void DestroyRepositoryRoot(RepositoryRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [SecuritySafeCritical]
  internal static unsafe IRepository GetRepository(RepositoryRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IRepository)gcHandle.Target;
  }

  /// <summary>
  /// The handle starts with a null target, so GetArtifacts returns null until AssignArtifactsRoot
  /// sets one.
  /// </summary>
  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe ArtifactsRoot* ConstructArtifactsRoot(ArtifactsRoot* self)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void DestroyArtifactsRoot(ArtifactsRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe ArtifactsRoot* AssignArtifactsRoot(ArtifactsRoot* self, IArtifacts artifacts)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Target = artifacts;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe IArtifacts GetArtifacts(ArtifactsRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IArtifacts)gcHandle.Target;
  }

  /// <summary>
  /// Same GCHandle scheme, holding a single configuration page.
  /// </summary>
  internal static unsafe PageRoot* ConstructPageRoot(PageRoot* self, IConfigurationPage page)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(page));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [SpecialName]
  internal static unsafe PageRoot* ConstructPageRoot(PageRoot* self, PageRoot* other)
  {
    IntPtr handle;
    GCHandle source;
    handle = new IntPtr(*(int*)other);
    source = (GCHandle)handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void DestroyPageRoot(PageRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe PageRoot* AssignPageRoot(PageRoot* self, IConfigurationPage page)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Target = page;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe IConfigurationPage GetPage(PageRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (IConfigurationPage)gcHandle.Target;
  }

  /// <summary>
  /// True when __native_dllmain_reason holds uint.MaxValue or __native_vcclrit_reason does not;
  /// otherwise true only when the DllMain reason is neither 1 nor 0, the Windows codes for process
  /// attach and process detach.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool CanRunManagedCode()
  {
    if (__native_dllmain_reason == uint.MaxValue)
    {
      return true;
    }
    if (__native_vcclrit_reason != uint.MaxValue)
    {
      return true;
    }
    return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
  }

  /// <summary>
  /// Always throws, carrying both the failure that stopped the load and the one raised while
  /// cleaning up after it.
  /// </summary>
  internal static void ModuleLoadExceptionHandler(Exception innerException, Exception nestedException)
  {
    throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load." + '\n', innerException, nestedException);
  }

  /// <summary>
  /// Both overloads always throw and never return to the caller.
  /// </summary>
  internal static void ModuleLoadException(string errorMessage)
  {
    throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
  }

  internal static void ModuleLoadException(string errorMessage, Exception innerException)
  {
    throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
  }

  /// <summary>
  /// Adds handler to the uninitializer's list; onUnloadEvent uses it to hook up
  /// _ModuleUninitializer_Handler.
  /// </summary>
  internal static void RegisterUnloadEvents(EventHandler handler)
  {
    CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
  }

  /// <summary>
  /// Reads the native GUID field by field: a 32-bit value at 0, 16-bit values at 4 and 6, and
  /// single bytes at 8 through 15, in the order the Guid constructor expects.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe Guid ConvertGuid(_GUID* guid)
  {
    Guid converted = new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    return converted;
  }

  /// <summary>
  /// Returns 0 in every case; the cookie is not read.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe int pinning_helper(void* cookie)
  {
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  [SecuritySafeCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool is_initialized()
  {
    // True while initialization is due: the per-process work is not done, or the native work is not
    // done and native startup is still uninitialized.
    return (HasPerProcess() && !perProcessInitialized) || (HasNative() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool start_app_domain_helper_thread()
  {
    return startHelperThread;
  }

  /// <summary>
  /// Zeroing initializedNative stops _ModuleUninitializer_Handler from doing its unload work.
  /// </summary>
  internal static void managed_ccctor_cleanup()
  {
    initializedNative = 0;
  }

  /// <summary>
  /// Clearing the flag lets the next _ModuleUninitializer_Handler call through the
  /// Interlocked.Exchange check.
  /// </summary>
  internal static void sync_thread_initialized()
  {
    uninitializedFlag = 0;
  }

  internal static void manual_destructor_cleanup()
  {
    destructorsRegistered = false;
  }

  /// <summary>
  /// Each reset_* method puts one stage marker back to NotStarted.
  /// </summary>
  internal static void reset_perAppDomainInitProgress()
  {
    perAppDomainInitProgress = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void reset_perProcessInitProgress()
  {
    perProcessInitProgress = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void reset_vtablesInitProgress()
  {
    vtablesInitProgress = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void reset_nativeInitProgress()
  {
    nativeInitProgress = CrtImplementationDetails.Progress.State.NotStarted;
  }

  /// <summary>
  /// The message is set before the step, so if InitializeDefaultDomain throws, GetMessage returns
  /// this text and onUninitializedLanguageSupport passes it to ModuleLoadException.
  /// </summary>
  [SecurityCritical]
  internal static unsafe void onAppDomainInitializationFailed(CrtImplementationDetails.LanguageSupport* support)
  {
    SetMessage((MessageRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain." + '\n');
    InitializeDefaultDomain();
  }

  /// <summary>
  /// Sets its failure message first, in the same way, before registering the unload handler.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void onUnloadEvent(CrtImplementationDetails.LanguageSupport* support)
  {
    SetMessage((MessageRoot*)support, "The C++ module failed to load during registration for the unload events." + '\n');
    RegisterUnloadEvents(new EventHandler(_ModuleUninitializer_Handler));
  }

  [SecurityCritical]
  internal static void unload_event()
  {
    _app_exit_callback();
  }

  /// <summary>
  /// Runs the parameterless _exit_callback, then clears the init flags. _cexit runs only when
  /// startedCRuntime is set, and in that case the native startup state goes back to uninitialized.
  /// Always returns 0 without reading the cookie.
  /// </summary>
  [SecurityCritical]
  internal static unsafe int _exit_callback(void* cookie)
  {
    _exit_callback();
    perProcessInitialized = false;
    if (startedCRuntime)
    {
      _cexit();
      __native_startup_state = __enative_startup_state.__uninitialized;
      startedCRuntime = false;
    }
    nativeInitialized = false;
    return 0;
  }

  /// <summary>
  /// Acts only after native init, and the exchange lets only the first caller through until the
  /// flag is cleared. The app-domain count drops before unload_event runs, and the default domain
  /// is torn down only if this was the last counted domain: with two domains, the first unload
  /// leaves 1 and skips it.
  /// </summary>
  [PrePrepareMethod]
  [SecurityCritical]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static void _ModuleUninitializer_Handler(object source, EventArgs arguments)
  {
    if (initializedNative != 0 && Interlocked.Exchange(ref uninitializedFlag, 1) == 0)
    {
      bool lastDomainLeft = Interlocked.Decrement(ref appDomainCount) == 0;
      unload_event();
      if (lastDomainLeft)
      {
        UninitializeDefaultDomain();
      }
    }
  }

  /// <summary>
  /// Undoes the appDomainCount increment made by onUninitializedLanguageSupport and runs the unload
  /// callbacks. If that cleanup throws, ModuleLoadExceptionHandler throws a nested exception
  /// carrying both failures, and this exception takes the place of the ModuleLoadException the
  /// caller would throw next.
  /// </summary>
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  internal static unsafe void onAppDomainInitializationFailedNested(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
  {
    try
    {
      bool lastDomainLeft = Interlocked.Decrement(ref appDomainCount) == 0;
      unload_event();
      if (lastDomainLeft)
      {
        UninitializeDefaultDomain();
      }
    }
    catch (Exception ex)
    {
      ModuleLoadExceptionHandler(innerException, ex);
    }
  }

  /// <summary>
  /// The LanguageSupport struct begins with a MessageRoot, so construction and destruction only
  /// manage that message handle.
  /// </summary>
  [SecurityCritical]
  internal static unsafe CrtImplementationDetails.LanguageSupport* vcclrit_ctor(CrtImplementationDetails.LanguageSupport* support)
  {
    ConstructMessageRoot((MessageRoot*)support);
    return support;
  }

  [SecurityCritical]
  internal static unsafe void vcclrit_dtor(CrtImplementationDetails.LanguageSupport* support)
  {
    DestroyMessageRoot((MessageRoot*)support);
  }

  /// <summary>
  /// Counts this app domain, then runs InitializeModule, with a general failure message set first
  /// so a failure in any step has text to report.
  /// </summary>
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void onUninitializedLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
  {
    bool domainCounted;
    domainCounted = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      SetMessage((MessageRoot*)support, "The C++ module failed to load." + '\n');
      // The increment sits in the finally of an empty constrained try, so a thread abort cannot
      // separate it from setting domainCounted; the catch then knows whether there is a count to
      // undo.
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref appDomainCount);
        domainCounted = true;
      }
      InitializeModule(support);
    }
    catch (Exception ex2)
    {
      // The count is undone only if it was taken; after that the load fails with whatever message
      // the last step set.
      if (domainCounted)
      {
        onAppDomainInitializationFailedNested(support, ex2);
      }
      ModuleLoadException(GetMessage((MessageRoot*)support), ex2);
    }
  }

  /// <summary>
  /// The handle starts with a null target, so GetMessage returns null until SetMessage is called.
  /// </summary>
  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe MessageRoot* ConstructMessageRoot(MessageRoot* self)
  {
    IntPtr handle;
    handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
    *(int*)self = (int)handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void DestroyMessageRoot(MessageRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)self = 0;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe MessageRoot* SetMessage(MessageRoot* self, string message)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    gcHandle.Target = message;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe string GetMessage(MessageRoot* self)
  {
    IntPtr handle;
    GCHandle gcHandle;
    handle = new IntPtr(*(int*)self);
    gcHandle = (GCHandle)handle;
    return (string)gcHandle.Target;
  }

  /// <summary>
  /// Returns the boxed GCHandle for lockHandle, or null while no lock object is set.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ValueType GetLockHandle()
  {
    IntPtr handle;
    if (lockHandle != null)
    {
      handle = new IntPtr(lockHandle);
      return (ValueType)GCHandle.FromIntPtr(handle);
    }
    return null;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void SetLockObject(object value)
  {
    // lockHandle is cleared before AllocateLockHandle stores a handle for value.
    lockHandle = null;
    AllocateLockHandle(value);
  }

  /// <summary>
  /// The lock counts as built whenever GetLockObject returns an object.
  /// </summary>
  [DebuggerStepThrough]
  [SecuritySafeCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool isBuilt()
  {
    return GetLockObject() != null;
  }

  /// <summary>
  /// The first call creates the lock object and resets the count, and each call then adds 1, so
  /// three calls leave lockCount at 3.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void @lock()
  {
    if (!isBuilt())
    {
      SetLockObject(new object());
      lockCount = 0;
    }
    lockCount = lockCount + 1;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void unlock()
  {
    lockCount = lockCount - 1;
    if (lockCount == 0)
      FreeLockHandle();
  }

  /// <summary>
  /// enter and exit take and release the monitor on the lock object; check_and_lock and
  /// release_and_unlock test that the object exists before calling them.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void enter()
  {
    Monitor.Enter(GetLockObject());
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void exit()
  {
    Monitor.Exit(GetLockObject());
  }

  /// <summary>
  /// Returns false without locking when no lock object exists, and callers then skip their guarded
  /// work.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool check_and_lock()
  {
    bool result;
    result = false;
    if (isBuilt())
    {
      enter();
      result = true;
    }
    return result;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool release_and_unlock()
  {
    bool result;
    result = false;
    if (isBuilt())
    {
      exit();
      result = true;
    }
    return result;
  }

  /// <summary>
  /// ptd_init adds a lock reference and reports whether the lock object exists; ptd_term drops one
  /// reference.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool ptd_init()
  {
    @lock();
    return isBuilt();
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void ptd_term()
  {
    unlock();
  }

  /// <summary>
  /// Appends func to an encoded callback list under the module lock, enlarging the buffer when it
  /// is full. Returns 0 on success, and -1 when func is null, no lock object exists, or memory runs
  /// out. The list's begin, end and size are passed by pointer and updated in place, so any list
  /// stored in this form can use the helper.
  /// </summary>
  [SecurityCritical]
  internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
  {
    delegate*<void>* end;
    delegate*<void>* begin;
    delegate*<void> registered;
    registered = null;
    if (func == null)
    {
      return -1;
    }
    if (check_and_lock())
    {
      try
      {
        try
        {
          begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
          end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
          // Slots are 4 bytes, so usedBytes >> 2 is the number of callbacks already stored.
          int usedBytes = (int)((nint)end - (nint)begin);
          // The list is full when the used slots reach the capacity: with capacity 32 this happens
          // once 32 callbacks are stored. With a capacity of 0, size-1 wraps to uint.MaxValue and
          // the list never grows.
          if (*__pexit_list_size - 1u < (uint)usedBytes >> 2)
          {
            try
            {
              // Grows by the current byte size, capped at 2048 bytes: 32 slots (128 bytes) become
              // 64, and 1024 slots (4096 bytes) become 1536.
              uint currentBytes = *__pexit_list_size * 4u;
              uint extraBytes;
              if (currentBytes < 2048u)
              {
                extraBytes = currentBytes;
              }
              else
              {
                extraBytes = 2048u;
              }
              IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + extraBytes)));
              // ReAllocHGlobal can move the block, so end is rebuilt from the saved byte offset.
              end = (delegate*<void>*)((nint)grown.ToPointer() + usedBytes);
              begin = (delegate*<void>*)grown.ToPointer();
              // The slot count grows by min(count, 512), which is extraBytes divided by 4.
              uint count = *__pexit_list_size;
              uint extraCount;
              if (512u < count)
              {
                extraCount = 512u;
              }
              else
              {
                extraCount = count;
              }
              *__pexit_list_size = count + extraCount;
            }
            catch (OutOfMemoryException)
            {
              // If the doubling fails, retry with a smaller buffer; the new size is the current
              // bytes plus 16, as the slot count grows by 4.
              IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4u + 16u)));
              // Keeps the same end offset as before, recomputed from the new base address.
              end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
              begin = (delegate*<void>*)grown.ToPointer();
              *__pexit_list_size = *__pexit_list_size + 4u;
            }
          }
          *end = func;
          // func has been stored in the first free slot and end moves past it; setting registered
          // makes the method return 0 below.
          end = end + 1;
          registered = func;
          *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
          *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
        }
        catch (OutOfMemoryException)
        {
        }
      }
      finally
      {
        // Runs on every path, including an out-of-memory failure that left registered null.
        release_and_unlock();
      }
      if (registered != null)
      {
        return 0;
      }
    }
    return -1;
  }

  /// <summary>
  /// Creates an empty exit list: the 128-byte buffer holds 32 four-byte slots, begin and end are
  /// the same encoded pointer, and the capacity is 32. Returns 1 on success and 0 when ptd_init
  /// reports no lock object; the reference ptd_init took is dropped before returning.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe int _initatexit_m()
  {
    int result;
    result = 0;
    if (ptd_init())
    {
      IntPtr buffer;
      buffer = Marshal.AllocHGlobal(128);
      __onexitbegin_m = (delegate*<void>*)EncodePointer(buffer.ToPointer());
      __onexitend_m = __onexitbegin_m;
      __exit_list_size = 32u;
      result = 1;
      ptd_term();
    }
    return result;
  }

  /// <summary>
  /// Sets up the app-domain list in the same way, but returns 1 even when ptd_init fails and does
  /// not call ptd_term, so the lock reference it takes stays held.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe int _initatexit_app_domain()
  {
    if (ptd_init())
    {
      IntPtr buffer;
      buffer = Marshal.AllocHGlobal(128);
      __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(buffer.ToPointer());
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32u;
    }
    return 1;
  }

  /// <summary>
  /// Gives the handle of the module that defines ThisModule; ResolveMethodPointer resolves method
  /// tokens against it.
  /// </summary>
  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle()
  {
    return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
  }

  /// <summary>
  /// Treats the pointer's value as a metadata method token, resolves it in this module, and returns
  /// the native entry point of that method.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
  {
    IntPtr pointer;
    pointer = GetThisModuleHandle().ResolveMethodHandle(unchecked((int)methodToken)).GetFunctionPointer();
    return (delegate*<void*>)pointer.ToPointer();
  }
}
