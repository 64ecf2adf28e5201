using System.Runtime.CompilerServices;

internal partial class Module1
{
  // The module's map of repositories by name; built when the module loads, freed at unload.
  [FixedAddressValueType]
  internal static std.map repositoryMap;

  internal static unsafe void InitializeRepositoryMap()
  {
    std.less comparator;
    std.pair_allocator allocator;
    fixed (std.map* map = &repositoryMap)
      ConstructTreeValue((std._Tree_val*)map, &comparator, &allocator);
    RegisterCleanup();
  }

  internal static unsafe void DestroyRepositoryMap()
  {
    fixed (std.map* map = &repositoryMap)
      DestroyMap(map);
  }
}
