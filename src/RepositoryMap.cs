using System.Runtime.CompilerServices;

internal partial class Module1
{
  // The module's map of repositories by name; built when the module loads, freed at unload.
  [FixedAddressValueType]
  internal static std.co repositoryMap;

  internal static unsafe void InitializeRepositoryMap()
  {
    std.cn comparator;
    std.cv allocator;
    fixed (std.co* map = &repositoryMap)
      ConstructTreeValue((std.cx*)map, &comparator, &allocator);
    RegisterCleanup();
  }

  internal static unsafe void DestroyRepositoryMap()
  {
    fixed (std.co* map = &repositoryMap)
      DestroyMap(map);
  }
}
