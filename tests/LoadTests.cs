/*
 * Checks Module1's load and unload machinery by reading and writing its static fields directly.
 * One test confirms that after first use every init progress field reads Finished and both exit
 * lists exist. Another drives the exit-list helper past its starting capacity, and a theory shows
 * which loader reasons allow managed code. The last test runs unload twice in a separate app
 * domain and checks the order of exit calls and the reset flags. Tests that change shared statics
 * put them back afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class LoadTests
{
  [Fact]
  public void FirstUseLoadsTheModule()
  {
    Assert.True(Module1.CanRunManagedCode());
    Assert.Equal(CrtImplementationDetails.Progress.State.Finished, Module1.vtablesInitProgress);
    Assert.Equal(CrtImplementationDetails.Progress.State.Finished, Module1.nativeInitProgress);
    Assert.Equal(CrtImplementationDetails.Progress.State.Finished, Module1.perProcessInitProgress);
    Assert.Equal(CrtImplementationDetails.Progress.State.Finished, Module1.perAppDomainInitProgress);
    Assert.Equal(1, Module1.initializedNative);
    // Both exit lists must already be allocated, so that registration works from the first call.
    Assert.True(Module1.__onexitbegin_m != null && Module1.__onexitbegin_app_domain != null);
    Assert.True(Module1.isBuilt());
    Assert.False(Module1.is_initialized());
    // Reads the map's element count at byte offset 8, as MapTests' Count does, and expects the
    // repository map to be empty right after load.
    fixed (std.map* map = &Module1.repositoryMap)
      Assert.Equal(0, *(int*)((byte*)map + 8));
    // The map's cleanup is the process list's one function.
    Assert.Equal(4L, (nint)Module1.DecodePointer(Module1.__onexitend_m) - (nint)Module1.DecodePointer(Module1.__onexitbegin_m));
  }

  [Fact]
  public void ExitListGrowsPastThirtyTwoSlots()
  {
    // The 128-byte buffer holds 32 four-byte pointers, matching size, so the 40 registrations
    // below force the helper to grow the list.
    uint size = 32u;
    delegate*<void>* buffer = (delegate*<void>*)Marshal.AllocHGlobal(128);
    delegate*<void>* begin = (delegate*<void>*)Module1.EncodePointer(buffer);
    delegate*<void>* end = begin;
    // Small integers are cast to function pointers only as markers; they are read back and never
    // called.
    for (int i = 1; i <= 40; i++)
      Assert.Equal(0, Module1._atexit_helper((delegate*<void>)i, &size, &end, &begin));
    // Capacity doubles once, from 32 to 64, which fits all 40 entries.
    Assert.Equal(64u, size);
    // Growth may move the list, so its start is decoded from begin rather than taken from the
    // first allocation.
    buffer = (delegate*<void>*)Module1.DecodePointer(begin);
    // 40 entries of 4 bytes each put end 160 bytes past the start, and the loop below checks they
    // sit in registration order.
    Assert.Equal(40L * 4, (nint)Module1.DecodePointer(end) - (nint)buffer);
    for (int i = 0; i < 40; i++)
      Assert.Equal(i + 1, (int)buffer[i]);
    // A null function is refused with -1.
    Assert.Equal(-1, Module1._atexit_helper(null, &size, &end, &begin));
    // With no lock built nothing is registered.
    object lockObject = Module1.GetLockObject();
    // Without a lock object the helper returns -1, so the old lock is saved first and restored
    // afterwards to keep later registrations working.
    Module1.FreeLockHandle();
    Assert.Equal(-1, Module1._atexit_helper((delegate*<void>)41, &size, &end, &begin));
    Module1.SetLockObject(lockObject);
    Marshal.FreeHGlobal((IntPtr)buffer);
  }

  [Theory]
  [InlineData(0u, false)]
  [InlineData(1u, false)]
  [InlineData(2u, true)]
  [InlineData(uint.MaxValue, true)]
  public void ManagedCodeRunsOutsideProcessAttachAndDetach(uint reason, bool expected)
  {
    Module1.__native_dllmain_reason = reason;
    try
    {
      Assert.Equal(expected, Module1.CanRunManagedCode());
    }
    finally
    {
      // uint.MaxValue is a reason that allows managed code, so later tests are not blocked.
      Module1.__native_dllmain_reason = uint.MaxValue;
    }
  }

  /// <summary>
  /// Static per app domain, so the child domain records its own trace.
  /// </summary>
  private static string calls = "";

  private static void First() => calls += "first ";

  private static void Second() => calls += "second ";

  private static void AppDomainExit() => calls += "domain ";

  // Runs in an app domain of its own, so that the module's unload does not touch the tests' domain.
  private static void UnloadTwice()
  {
    Module1._atexit_m(&First);
    Module1._atexit_m(&Second);
    fixed (uint* size = &Module1.__exit_list_size_app_domain)
    fixed (delegate*<void>** end = &Module1.__onexitend_app_domain)
    fixed (delegate*<void>** begin = &Module1.__onexitbegin_app_domain)
      Module1._atexit_helper(&AppDomainExit, size, end, begin);
    // The expected trace shows each function ran once across two calls: the app-domain list first,
    // then the process list in reverse registration order.
    Module1._ModuleUninitializer_Handler(null, EventArgs.Empty);
    Module1._ModuleUninitializer_Handler(null, EventArgs.Empty);
    calls += string.Join(" ", Module1.perProcessInitialized, Module1.nativeInitialized, Module1.startedCRuntime, Module1.__native_startup_state, Module1.__onexitbegin_m == null, Module1.isBuilt());
    // The trace crosses back to the test's domain through domain data, since each domain has its
    // own calls field.
    AppDomain.CurrentDomain.SetData("calls", calls);
  }

  [Fact]
  public void UnloadRunsExitFunctionsOnceAndResets()
  {
    // Reuses this domain's setup so the child can load the test assembly.
    AppDomain domain = AppDomain.CreateDomain("unload", null, AppDomain.CurrentDomain.SetupInformation);
    try
    {
      domain.DoCallBack(UnloadTwice);
      Assert.Equal("domain second first False False False __uninitialized True False", domain.GetData("calls"));
    }
    finally
    {
      AppDomain.Unload(domain);
    }
  }
}
