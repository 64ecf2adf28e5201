// Stand-in for the mixed-mode runtime the module was built with (not available here): the types
// of namespace CrtImplementationDetails, the start, and the Module1 members that load and unload
// the module and keep its exit-function lists.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct LanguageSupport // the MessageRoot at 0
  {
  }

  internal class Progress
  {
    internal enum State
    {
      NotStarted,
      Started,
      Finished
    }
  }

  internal class ThisModule
  {
  }

  internal class ModuleLoadException : Exception
  {
    internal ModuleLoadException(string message) : base(message)
    {
    }

    internal ModuleLoadException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }

  internal class ModuleLoadExceptionHandlerException : ModuleLoadException
  {
    internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
    {
      NestedException = nestedException;
    }

    internal Exception NestedException { get; }
  }

  internal class ModuleUninitializer
  {
    internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    // The handler runs when this app domain unloads or the process exits.
    internal void AddHandler(EventHandler handler)
    {
      AppDomain.CurrentDomain.DomainUnload += handler;
      AppDomain.CurrentDomain.ProcessExit += handler;
    }
  }
}

internal enum __enative_startup_state
{
  __uninitialized,
  __initializing,
  __initialized
}

internal partial class Module1
{
  // The process exit list: its encoded begin and end, and its slot count.
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitbegin_m;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitend_m;
  [FixedAddressValueType]
  internal static uint __exit_list_size;
  // startedCRuntime: this module started the C runtime, so it shuts it down at unload.
  [FixedAddressValueType]
  internal static bool perProcessInitialized;
  [FixedAddressValueType]
  internal static bool nativeInitialized;
  [FixedAddressValueType]
  internal static bool startedCRuntime;
  [FixedAddressValueType]
  internal static int appDomainCount;
  [FixedAddressValueType]
  internal static bool startHelperThread;
  [FixedAddressValueType]
  internal static __enative_startup_state __native_startup_state;
  [FixedAddressValueType]
  internal static uint __native_dllmain_reason = uint.MaxValue;
  [FixedAddressValueType]
  internal static uint __native_vcclrit_reason = uint.MaxValue;

  // The start: any first use of the module loads it.
  static unsafe Module1()
  {
    CrtImplementationDetails.LanguageSupport support;
    vcclrit_ctor(&support);
    try
    {
      onUninitializedLanguageSupport(&support);
    }
    finally
    {
      vcclrit_dtor(&support);
    }
  }

  internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* support)
  {
    SetMessage((MessageRoot*)support, "The C++ module failed to load during vtable initialization." + '\n');
    vtablesInitProgress = CrtImplementationDetails.Progress.State.Started;
    vtablesInitProgress = CrtImplementationDetails.Progress.State.Finished;
    if (AppDomain.CurrentDomain.IsDefaultAppDomain())
      onAppDomainInitializationFailed(support);
    SetMessage((MessageRoot*)support, "The C++ module failed to load during native initialization." + '\n');
    nativeInitProgress = CrtImplementationDetails.Progress.State.Started;
    InitializeNative();
    nativeInitProgress = CrtImplementationDetails.Progress.State.Finished;
    SetMessage((MessageRoot*)support, "The C++ module failed to load during process initialization." + '\n');
    perProcessInitProgress = CrtImplementationDetails.Progress.State.Started;
    InitializePerProcess();
    perProcessInitProgress = CrtImplementationDetails.Progress.State.Finished;
    SetMessage((MessageRoot*)support, "The C++ module failed to load during appdomain initialization." + '\n');
    perAppDomainInitProgress = CrtImplementationDetails.Progress.State.Started;
    _initatexit_app_domain();
    perAppDomainInitProgress = CrtImplementationDetails.Progress.State.Finished;
    onUnloadEvent(support);
    initializedNative = 1;
  }

  // The default domain does the native and per-process steps while they are due.
  internal static void InitializeDefaultDomain()
  {
    if (is_initialized())
    {
      InitializeNative();
      InitializePerProcess();
    }
  }

  internal static void InitializeNative()
  {
    if (HasNative() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized)
    {
      // This module starts the C runtime, so it shuts it down at unload.
      __native_startup_state = __enative_startup_state.__initialized;
      nativeInitialized = true;
      startedCRuntime = true;
    }
  }

  internal static void InitializePerProcess()
  {
    if (HasPerProcess() && !perProcessInitialized)
    {
      // The lock is held while the initializers register their exit functions.
      ptd_init();
      try
      {
        _initatexit_m();
        InitializeRepositoryMap();
        perProcessInitialized = true;
      }
      finally
      {
        ptd_term();
      }
    }
  }

  // The module has per-process initializers (the repository map) and native work (the C runtime).
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasPerProcess()
  {
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasNative()
  {
    return true;
  }

  internal static unsafe void AllocateLockHandle(object value)
  {
    lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
  }

  internal static object GetLockObject()
  {
    ValueType handle = GetLockHandle();
    return handle == null ? null : ((GCHandle)handle).Target;
  }

  internal static unsafe void FreeLockHandle()
  {
    if (lockHandle != null)
      GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
    lockHandle = null;
  }

  internal static unsafe int _atexit_m(delegate*<void> func)
  {
    fixed (uint* size = &__exit_list_size)
    fixed (delegate*<void>** end = &__onexitend_m)
    fixed (delegate*<void>** begin = &__onexitbegin_m)
      return _atexit_helper(func, size, end, begin);
  }

  internal static unsafe void _exit_callback()
  {
    RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
  }

  internal static unsafe void _app_exit_callback()
  {
    if (__onexitbegin_app_domain != null)
    {
      RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
      // Gives back the lock reference that _initatexit_app_domain kept.
      ptd_term();
    }
  }

  // Runs an exit list's functions, last registered first, then frees the list.
  internal static unsafe void RunExitList(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd, ref uint size)
  {
    if (encodedBegin == null)
      return;
    delegate*<void>* begin = (delegate*<void>*)DecodePointer(encodedBegin);
    delegate*<void>* end = (delegate*<void>*)DecodePointer(encodedEnd);
    encodedBegin = null;
    encodedEnd = null;
    size = 0u;
    while (--end >= begin)
    {
      if (*end != null)
        (*end)();
    }
    Marshal.FreeHGlobal(new IntPtr(begin));
  }

  internal static unsafe void UninitializeDefaultDomain()
  {
    _exit_callback(null);
  }
}
