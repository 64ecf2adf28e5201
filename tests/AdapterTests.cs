using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Taldetix.Connect;
using Xunit;

public unsafe class AdapterTests
{
  private class Plain : IConnector, IArtifact, IArtifacts, IConfigurationPages, IConfigurationPage, IRepository
  {
  }

  private class Dialog : IConnector, IConfigurable
  {
    internal long Window = -1;

    public void Configure(long parentWindow)
    {
      if (parentWindow == 0)
        throw new InvalidOperationException("no window");
      Window = parentWindow;
    }
  }

  private static cr* Root(ConnectorNetAdapter* adapter) => (cr*)((byte*)adapter + 20);

  [Fact]
  public void ConfigurableConnectorGetsTheWindow()
  {
    ConnectorNetAdapter* adapter = stackalloc ConnectorNetAdapter[1];
    Dialog dialog = new Dialog();
    Module1.ConstructConnectorRoot(Root(adapter), dialog);
    Assert.True(Module1.IsConfigurable(adapter));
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
    Assert.False(Module1.IsConfigurable(&adapter));
    Module1.Configure(&adapter, (HWND__*)0x1234);
    Module1.DestroyConnectorRoot(Root(&adapter));
    ArtifactNetAdapter artifact;
    Assert.False(Module1.IsArtifactConfigurable(&artifact));
  }

  private static object Target(void* root) => GCHandle.FromIntPtr((IntPtr)(*(int*)root)).Target;

  [Fact]
  public void RootsCopyAssignAndFreeTheirHandles()
  {
    Plain first = new Plain(), second = new Plain();
    int* roots = stackalloc int[2];
    Module1.ConstructConnectorRoot((cr*)roots, first);
    Module1.ConstructConnectorRoot((cr*)roots + 1, (cr*)roots);
    Assert.NotEqual(roots[0], roots[1]);
    Assert.Same(first, Module1.GetConnector((cr*)roots + 1));
    int handle = roots[0];
    Module1.AssignConnectorRoot((cr*)roots, second);
    Assert.Equal(handle, roots[0]);
    Assert.Same(second, Module1.ConnectorFromRoot((cr*)roots));
    Assert.Same(first, Target(roots + 1));
    Module1.DestroyConnectorRoot((cr*)roots);
    Module1.DestroyConnectorRoot((cr*)roots + 1);
    Assert.Equal(0, roots[0] | roots[1]);

    Module1.ConstructAppDomainRoot((cs*)roots, AppDomain.CurrentDomain);
    Module1.ConstructAppDomainRoot((cs*)roots + 1, (cs*)roots);
    Assert.Same(AppDomain.CurrentDomain, Module1.GetAppDomain((cs*)roots + 1));
    Module1.DestroyAppDomainRoot((cs*)roots);
    Module1.DestroyAppDomainRoot((cs*)roots + 1);

    Module1.ConstructArtifactRoot((dd*)roots, first);
    Module1.ConstructArtifactRoot((dd*)roots + 1, (dd*)roots);
    Module1.AssignArtifactRoot((dd*)roots, second);
    Assert.Same(second, Module1.GetArtifact((dd*)roots));
    Assert.Same(first, Module1.GetArtifact((dd*)roots + 1));
    Module1.DestroyArtifactRoot((dd*)roots);
    Module1.DestroyArtifactRoot((dd*)roots + 1);

    Module1.ConstructPagesRoot((de*)roots, first);
    Module1.ConstructPagesRoot((de*)roots + 1, (de*)roots);
    Module1.AssignPagesRoot((de*)roots, second);
    Assert.Same(second, Module1.GetPages((de*)roots));
    Assert.Same(first, Module1.GetPages((de*)roots + 1));
    Module1.DestroyPagesRoot((de*)roots);
    Module1.DestroyPagesRoot((de*)roots + 1);

    Module1.ConstructPageRoot((dj*)roots, first);
    Module1.ConstructPageRoot((dj*)roots + 1, (dj*)roots);
    Module1.AssignPageRoot((dj*)roots, second);
    Assert.Same(second, Module1.GetPage((dj*)roots));
    Assert.Same(first, Module1.GetPage((dj*)roots + 1));
    Module1.DestroyPageRoot((dj*)roots);
    Module1.DestroyPageRoot((dj*)roots + 1);

    Module1.ConstructRepositoryRoot((dg*)roots, first);
    Assert.Same(first, Module1.GetRepository((dg*)roots));
    Module1.DestroyRepositoryRoot((dg*)roots);

    Module1.ConstructArtifactsRoot((dh*)roots);
    Assert.Null(Module1.GetArtifacts((dh*)roots));
    Module1.AssignArtifactsRoot((dh*)roots, first);
    Assert.Same(first, Module1.GetArtifacts((dh*)roots));
    Module1.DestroyArtifactsRoot((dh*)roots);

    Module1.ConstructMessageRoot((dk*)roots);
    Assert.Null(Module1.GetMessage((dk*)roots));
    Module1.SetMessage((dk*)roots, "loading");
    Assert.Equal("loading", Module1.GetMessage((dk*)roots));
    Module1.DestroyMessageRoot((dk*)roots);
    Assert.Equal(0, roots[0]);
  }

  [Fact]
  public void DatesBecomeOleAutomationDates()
  {
    ATL.COleDateTime date;
    Module1.ConstructDateTime(&date, 2000, 1, 1, 12, 0, 0);
    Assert.Equal(new DateTime(2000, 1, 1, 12, 0, 0).ToOADate(), *(double*)&date);
    Assert.Equal(0, *(int*)((byte*)&date + 8));
    Module1.ConstructDateTime(&date, 1899, 12, 29, 6, 0, 0);
    Assert.Equal(new DateTime(1899, 12, 29, 6, 0, 0).ToOADate(), *(double*)&date);
    Module1.ConstructDateTime(&date, 2001, 2, 30, 0, 0, 0);
    Assert.Equal(1, *(int*)((byte*)&date + 8));
  }

  [Fact]
  public void GuidsAndMethodTokensConvert()
  {
    Guid guid = new Guid("00112233-4455-6677-8899-aabbccddeeff");
    byte[] bytes = guid.ToByteArray();
    fixed (byte* native = bytes)
      Assert.Equal(guid, Module1.ConvertGuid((_GUID*)native));
    MethodInfo method = typeof(Module1).GetMethod("wmemcmp", BindingFlags.Static | BindingFlags.NonPublic);
    Assert.Equal(method.MethodHandle.GetFunctionPointer(), (IntPtr)Module1.ResolveMethodPointer((delegate*<void*>)method.MetadataToken));
  }
}
