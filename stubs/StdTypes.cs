// Stand-in for the C++ library types the module was built with (not available here), with the
// sizes of a 32-bit build; ../shared/DESIGN.md gives the offsets the code uses.
using System.Runtime.InteropServices;

namespace std
{
  [StructLayout(LayoutKind.Sequential, Size = 28)]
  internal struct wstring
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct wstring_allocator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct map // of wstring to Repository
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct _Tree // the map's tree
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct _Tree_val
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct _Tree_const_iterator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct _Tree_iterator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct _Tree_unchecked_const_iterator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct less // of wstring keys
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct pair_allocator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct node_allocator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 36)]
  internal struct pair // of key and Repository
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 36)]
  internal struct _Pair_base // of pair
  {
  }

  internal struct _Tree_nod
  {
    [StructLayout(LayoutKind.Sequential, Size = 52)]
    internal struct _Node
    {
    }
  }
}
