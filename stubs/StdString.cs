// Stand-in for the C++ library's wide-string members that the module was built with (not available
// here). Layout of std.wstring: text inline at 0 while the capacity at 20 is 7 or less, else a heap
// pointer at 0; length at 16. Errors the library would throw are thrown as managed exceptions.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
  internal const uint MaxStringSize = 0x7FFFFFFEu;

  internal static unsafe ushort* Chars(std.wstring* self)
  {
    if (7u < (uint)*(int*)((nint)self + 20))
      return (ushort*)*(int*)self;
    return (ushort*)self;
  }

  // Sets the length and the final 0.
  internal static unsafe void Eos(std.wstring* self, uint _Newsize)
  {
    *(int*)((nint)self + 16) = (int)_Newsize;
    Chars(self)[_Newsize] = 0;
  }

  internal static unsafe std.wstring* Assign(std.wstring* self, std.wstring* _Right, uint _Roff, uint _Count)
  {
    uint size = (uint)*(int*)((nint)_Right + 16);
    if (size < _Roff)
      throw new ArgumentOutOfRangeException(nameof(_Roff), "invalid string position");
    if (size - _Roff < _Count)
      _Count = size - _Roff;
    if (self == _Right)
    {
      // Assigning a part of itself: the part moves to the front.
      MoveChars(Chars(self), Chars(self) + _Roff, _Count);
      Eos(self, _Count);
    }
    else if (Grow(self, _Count, false))
    {
      CopyChars(Chars(self), Chars(_Right) + _Roff, _Count);
      Eos(self, _Count);
    }
    return self;
  }

  internal static unsafe std.wstring* Assign(std.wstring* self, ushort* _Ptr, uint _Count)
  {
    if (Inside(self, _Ptr))
      return Assign(self, self, (uint)(_Ptr - Chars(self)), _Count);
    if (Grow(self, _Count, false))
    {
      CopyChars(Chars(self), _Ptr, _Count);
      Eos(self, _Count);
    }
    return self;
  }

  internal static unsafe int Compare(std.wstring* self, uint _Off, uint _N0, ushort* _Ptr, uint _Count)
  {
    uint size = (uint)*(int*)((nint)self + 16);
    if (size < _Off)
      throw new ArgumentOutOfRangeException(nameof(_Off), "invalid string position");
    if (size - _Off < _N0)
      _N0 = size - _Off;
    int result = wmemcmp(Chars(self) + _Off, _Ptr, _N0 < _Count ? _N0 : _Count);
    if (result != 0)
      return result;
    return _N0 < _Count ? -1 : _N0 == _Count ? 0 : 1;
  }

  internal static unsafe std.wstring* Append(std.wstring* self, ushort* _Ptr, uint _Count)
  {
    uint size = (uint)*(int*)((nint)self + 16);
    if (MaxStringSize - size < _Count)
      throw new ArgumentException("string too long");
    // Text from self is found again by its offset, since the buffer may move.
    long offset = Inside(self, _Ptr) ? _Ptr - Chars(self) : -1;
    if (Grow(self, size + _Count, false))
    {
      CopyChars(Chars(self) + size, offset < 0 ? _Ptr : Chars(self) + offset, _Count);
      Eos(self, size + _Count);
    }
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool Grow(std.wstring* self, uint _Newsize, [MarshalAs(UnmanagedType.U1)] bool _Trim)
  {
    if (MaxStringSize < _Newsize)
      throw new ArgumentException("string too long");
    uint capacity = (uint)*(int*)((nint)self + 20);
    uint size = (uint)*(int*)((nint)self + 16);
    if (capacity < _Newsize)
    {
      // Grows by half the capacity at least; the text moves to the new heap buffer.
      uint newCapacity = _Newsize | 7u;
      if (newCapacity - capacity < capacity / 2u && capacity <= MaxStringSize - capacity / 2u)
        newCapacity = capacity + capacity / 2u;
      ushort* buffer = (ushort*)@new((newCapacity + 1u) * 2u);
      if (buffer == null)
        throw new OutOfMemoryException();
      CopyChars(buffer, Chars(self), size);
      Tidy(self, true, 0u);
      *(int*)self = (int)buffer;
      *(int*)((nint)self + 20) = (int)newCapacity;
      Eos(self, size);
    }
    else if (_Trim && _Newsize <= 7u)
    {
      Tidy(self, true, _Newsize < size ? _Newsize : size);
    }
    else if (_Newsize == 0u)
    {
      Eos(self, 0u);
    }
    return 0u < _Newsize;
  }
}
