/*
 * Checks the module's adapters and roots from managed code: a connector is configured only when it
 * implements IConfigurable, each kind of root keeps its own GCHandle to a managed object through
 * construct, copy, assign and destroy, and dates, GUIDs and method tokens convert. Native memory
 * is laid out by hand, with stackalloc or locals, so every root is one int holding a handle value.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Taldetix.Connect;
using Xunit;

public unsafe class AdapterTests
{
  /// <summary>
  /// Plain implements every SDK interface so that one object can fill each kind of root below.
  /// </summary>
  private class Plain : IConnector, IArtifact, IArtifacts, IConfigurationPages, IConfigurationPage, IRepository
  {
  }

  private class Dialog : IConnector, IConfigurable
  {
    internal long Window = -1;

    public void Configure(long parentWindow)
    {
      // Throwing on a zero window lets a test see that an exception from the connector's own
      // Configure is not swallowed.
      if (parentWindow == 0)
        throw new InvalidOperationException("no window");
      Window = parentWindow;
    }
  }

  /// <summary>
  /// The root sits at byte 20 of the 24-byte adapter, after the 20-byte native Connector base,
  /// matching the offset in example/Program.cs.
  /// </summary>
  private static ConnectorRoot* Root(ConnectorNetAdapter* adapter) => (ConnectorRoot*)((byte*)adapter + 20);

  [Fact]
  public void ConfigurableConnectorGetsTheWindow()
  {
    ConnectorNetAdapter* adapter = stackalloc ConnectorNetAdapter[1];
    Dialog dialog = new Dialog();
    Module1.ConstructConnectorRoot(Root(adapter), dialog);
    Assert.True(Module1.IsConfigurable(adapter));
    // The pointer value 0x1234 reaches the connector as the long 0x1234.
    Module1.Configure(adapter, (HWND__*)0x1234);
    Assert.Equal(0x1234L, dialog.Window);
    // An exception from the connector's own Configure reaches the caller.
    Assert.Throws<InvalidOperationException>(() => Module1.Configure(adapter, null));
    Module1.DestroyConnectorRoot(Root(adapter));
  }

  [Fact]
  public void ConnectorWithoutConfigurationIsSkipped()
  {
    ConnectorNetAdapter adapter;
    Module1.ConstructConnectorRoot(Root(&adapter), new Plain());
    // Plain lacks IConfigurable, so the following Configure call is expected to return without
    // error and without reaching any connector method.
    Assert.False(Module1.IsConfigurable(&adapter));
    Module1.Configure(&adapter, (HWND__*)0x1234);
    Module1.DestroyConnectorRoot(Root(&adapter));
    ArtifactNetAdapter artifact;
    Assert.False(Module1.IsArtifactConfigurable(&artifact));
  }

  /// <summary>
  /// Reads the int at a root as a GCHandle's IntPtr, which assumes the 32-bit layout of the roots.
  /// </summary>
  private static object Target(void* root) => GCHandle.FromIntPtr((IntPtr)(*(int*)root)).Target;

  [Fact]
  public void RootsCopyAssignAndFreeTheirHandles()
  {
    Plain first = new Plain(), second = new Plain();
    int* roots = stackalloc int[2];
    Module1.ConstructConnectorRoot((ConnectorRoot*)roots, first);
    // Copy construction allocates a second handle to the same object, so the two slots hold
    // different values.
    Module1.ConstructConnectorRoot((ConnectorRoot*)roots + 1, (ConnectorRoot*)roots);
    Assert.NotEqual(roots[0], roots[1]);
    Assert.Same(first, Module1.GetConnector((ConnectorRoot*)roots + 1));
    int handle = roots[0];
    // Assignment retargets the existing handle: the slot keeps its value while the copy in the
    // second slot still reaches the first object.
    Module1.AssignConnectorRoot((ConnectorRoot*)roots, second);
    Assert.Equal(handle, roots[0]);
    Assert.Same(second, Module1.ConnectorFromRoot((ConnectorRoot*)roots));
    Assert.Same(first, Target(roots + 1));
    Module1.DestroyConnectorRoot((ConnectorRoot*)roots);
    Module1.DestroyConnectorRoot((ConnectorRoot*)roots + 1);
    // Destroying a root zeroes its slot, so after both are destroyed the OR of the two ints is 0.
    Assert.Equal(0, roots[0] | roots[1]);

    Module1.ConstructAppDomainRoot((AppDomainRoot*)roots, AppDomain.CurrentDomain);
    Module1.ConstructAppDomainRoot((AppDomainRoot*)roots + 1, (AppDomainRoot*)roots);
    Assert.Same(AppDomain.CurrentDomain, Module1.GetAppDomain((AppDomainRoot*)roots + 1));
    Module1.DestroyAppDomainRoot((AppDomainRoot*)roots);
    Module1.DestroyAppDomainRoot((AppDomainRoot*)roots + 1);

    Module1.ConstructArtifactRoot((ArtifactRoot*)roots, first);
    Module1.ConstructArtifactRoot((ArtifactRoot*)roots + 1, (ArtifactRoot*)roots);
    Module1.AssignArtifactRoot((ArtifactRoot*)roots, second);
    Assert.Same(second, Module1.GetArtifact((ArtifactRoot*)roots));
    Assert.Same(first, Module1.GetArtifact((ArtifactRoot*)roots + 1));
    Module1.DestroyArtifactRoot((ArtifactRoot*)roots);
    Module1.DestroyArtifactRoot((ArtifactRoot*)roots + 1);

    Module1.ConstructPagesRoot((PagesRoot*)roots, first);
    Module1.ConstructPagesRoot((PagesRoot*)roots + 1, (PagesRoot*)roots);
    Module1.AssignPagesRoot((PagesRoot*)roots, second);
    Assert.Same(second, Module1.GetPages((PagesRoot*)roots));
    Assert.Same(first, Module1.GetPages((PagesRoot*)roots + 1));
    Module1.DestroyPagesRoot((PagesRoot*)roots);
    Module1.DestroyPagesRoot((PagesRoot*)roots + 1);

    Module1.ConstructPageRoot((PageRoot*)roots, first);
    Module1.ConstructPageRoot((PageRoot*)roots + 1, (PageRoot*)roots);
    Module1.AssignPageRoot((PageRoot*)roots, second);
    Assert.Same(second, Module1.GetPage((PageRoot*)roots));
    Assert.Same(first, Module1.GetPage((PageRoot*)roots + 1));
    Module1.DestroyPageRoot((PageRoot*)roots);
    Module1.DestroyPageRoot((PageRoot*)roots + 1);

    // Repository roots are only constructed from an object, read and destroyed here; no copy or
    // assign is exercised.
    Module1.ConstructRepositoryRoot((RepositoryRoot*)roots, first);
    Assert.Same(first, Module1.GetRepository((RepositoryRoot*)roots));
    Module1.DestroyRepositoryRoot((RepositoryRoot*)roots);

    // A default-constructed artifacts root yields null until an object is assigned to it.
    Module1.ConstructArtifactsRoot((ArtifactsRoot*)roots);
    Assert.Null(Module1.GetArtifacts((ArtifactsRoot*)roots));
    Module1.AssignArtifactsRoot((ArtifactsRoot*)roots, first);
    Assert.Same(first, Module1.GetArtifacts((ArtifactsRoot*)roots));
    Module1.DestroyArtifactsRoot((ArtifactsRoot*)roots);

    // A message root starts empty and its slot is 0 again once destroyed.
    Module1.ConstructMessageRoot((MessageRoot*)roots);
    Assert.Null(Module1.GetMessage((MessageRoot*)roots));
    Module1.SetMessage((MessageRoot*)roots, "loading");
    Assert.Equal("loading", Module1.GetMessage((MessageRoot*)roots));
    Module1.DestroyMessageRoot((MessageRoot*)roots);
    Assert.Equal(0, roots[0]);
  }

  [Fact]
  public void DatesBecomeOleAutomationDates()
  {
    ATL.COleDateTime date;
    Module1.ConstructDateTime(&date, 2000, 1, 1, 12, 0, 0);
    // Noon on 1 January 2000 is the OLE Automation date 36526.5; the int at byte 8 is the status,
    // 0 for valid.
    Assert.Equal(new DateTime(2000, 1, 1, 12, 0, 0).ToOADate(), *(double*)&date);
    Assert.Equal(0, *(int*)((byte*)&date + 8));
    // Before the 30 December 1899 epoch the day is negative but the time part stays positive:
    // 06:00 on 29 December 1899 is -1.25.
    Module1.ConstructDateTime(&date, 1899, 12, 29, 6, 0, 0);
    Assert.Equal(new DateTime(1899, 12, 29, 6, 0, 0).ToOADate(), *(double*)&date);
    Module1.ConstructDateTime(&date, 2001, 2, 30, 0, 0, 0);
    // 30 February is not a real day, and the status is expected to be 1, invalid.
    Assert.Equal(1, *(int*)((byte*)&date + 8));
  }

  [Fact]
  public void GuidsAndMethodTokensConvert()
  {
    Guid guid = new Guid("00112233-4455-6677-8899-aabbccddeeff");
    // Guid.ToByteArray gives the first three fields little-endian, the same bytes as a native GUID
    // in memory, so ConvertGuid should rebuild the same Guid.
    byte[] bytes = guid.ToByteArray();
    fixed (byte* native = bytes)
      Assert.Equal(guid, Module1.ConvertGuid((_GUID*)native));
    MethodInfo method = typeof(Module1).GetMethod("wmemcmp", BindingFlags.Static | BindingFlags.NonPublic);
    // The metadata token of wmemcmp is passed as a function pointer, and ResolveMethodPointer must
    // map it to the same entry point the runtime reports for that method.
    Assert.Equal(method.MethodHandle.GetFunctionPointer(), (IntPtr)Module1.ResolveMethodPointer((delegate*<void*>)method.MetadataToken));
  }
}
