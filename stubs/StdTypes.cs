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
  internal struct co // map of wstring to Repository
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct cp // its tree
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct cx // the tree's value
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct cm // iterator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct cq // iterator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct cy // iterator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct cn // key comparator
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct cv // allocator of pairs
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 1)]
  internal struct cz // allocator of nodes
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 36)]
  internal struct ct // pair of key and Repository
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 36)]
  internal struct cu // pair of key and Repository
  {
  }

  internal struct cw
  {
    [StructLayout(LayoutKind.Sequential, Size = 52)]
    internal struct _Node
    {
    }
  }
}
