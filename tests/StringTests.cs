/*
 * Tests the module's wide string type through raw field reads. Text builds a .NET string from
 * Chars and the length at offset 16. Capacity reads offset 20, and Make constructs a string from a
 * pinned .NET string. The tests cover the seven-unit inline buffer and the move to heap storage,
 * comparisons, assigning and appending from the string's own text, position errors, shrinking back
 * inline and move assignment. Parallel tests are turned off for the assembly, so tests that change
 * Module1's statics never overlap.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class StringTests
{
  internal static string Text(std.wstring* s) => new string((char*)Module1.Chars(s), 0, *(int*)((byte*)s + 16));

  internal static uint Capacity(std.wstring* s) => *(uint*)((byte*)s + 20);

  internal static std.wstring* Make(std.wstring* s, string text)
  {
    // Pinning keeps the pointer valid during construction, and .NET strings end with a null unit.
    fixed (char* chars = text)
      return Module1.ConstructString(s, (ushort*)chars);
  }

  [Fact]
  public void AppendPastSevenUnitsMovesToTheHeapAndCompares()
  {
    std.wstring* s = stackalloc std.wstring[1];
    std.wstring* other = stackalloc std.wstring[1];
    Make(s, "repo");
    // The four units of "repo" fit inline, where capacity is 7.
    Assert.Equal(7u, Capacity(s));
    fixed (char* tail = "sitory-one")
      Module1.AppendChars(s, (ushort*)tail);
    Assert.Equal("repository-one", Text(s));
    Assert.True(Capacity(s) > 7u);
    // Once grown, the characters no longer sit at the string's own address.
    Assert.NotEqual((IntPtr)s, (IntPtr)Module1.Chars(s));
    fixed (char* same = "repository-one")
      Assert.True(Module1.StringEqualsChars(s, (ushort*)same));
    Make(other, "repository");
    // "repository" is a prefix of the longer text, so it compares as smaller.
    Assert.True(Module1.Compare(s, other) > 0);
    Assert.True(Module1.StringLess(other, s));
    Assert.False(Module1.StringLess(s, other));
    fixed (char* larger = "repositoz")
      Assert.True(Module1.CompareChars(s, (ushort*)larger) < 0);
    Module1.Destroy(s);
    Module1.Destroy(other);
  }

  [Fact]
  public void AssignsAndAppendsFromItsOwnText()
  {
    std.wstring* s = stackalloc std.wstring[1];
    Make(s, "abcdefghij");
    // The source lies inside the string's own buffer: from index 4, "abcdefghij" becomes "efghij".
    Module1.AssignChars(s, Module1.Chars(s) + 4);
    Assert.Equal("efghij", Text(s));
    // Appending its own text doubles it to 12 units, which is past the inline limit.
    Module1.AppendChars(s, Module1.Chars(s));
    // After the first append, Chars(s)+6 points at the second "efghij", giving three copies.
    Module1.AppendChars(s, Module1.Chars(s) + 6);
    Assert.Equal("efghijefghijefghij", Text(s));
    Module1.Destroy(s);
  }

  [Fact]
  public void PositionPastTheEndIsAnError()
  {
    std.wstring* s = stackalloc std.wstring[1];
    std.wstring* copy = stackalloc std.wstring[1];
    Make(s, "abc");
    // A count of uint.MaxValue is cut to the units left, so from index 1 of "abc" this gives "bc".
    Module1.ConstructString(copy, s, 1u, uint.MaxValue, null);
    Assert.Equal("bc", Text(copy));
    // Position 4 is past the length of 3.
    Assert.Throws<ArgumentOutOfRangeException>(() => Module1.ConstructString(copy, s, 4u, 1u, null));
    Module1.Destroy(copy);
    Module1.Destroy(s);
  }

  [Fact]
  public void ReservesAndShrinksBackInline()
  {
    std.wstring* s = stackalloc std.wstring[1];
    Make(s, "abc");
    Module1.Reserve(s, 100u);
    Assert.True(Capacity(s) >= 100u);
    Assert.Equal("abc", Text(s));
    // With a length of 3, asking for 5 lets the text return to the inline buffer at the string's
    // own address.
    Module1.Reserve(s, 5u);
    Assert.Equal(7u, Capacity(s));
    Assert.Equal((IntPtr)s, (IntPtr)Module1.Chars(s));
    Assert.Equal("abc", Text(s));
    Module1.Destroy(s);
  }

  [Fact]
  public void MoveAssignTakesHeapAndInlineText()
  {
    std.wstring* source = stackalloc std.wstring[1];
    std.wstring* target = stackalloc std.wstring[1];
    Make(source, "a string on the heap");
    Make(target, "old");
    ushort* buffer = Module1.Chars(source);
    Module1.MoveAssign(target, source);
    Assert.Equal("a string on the heap", Text(target));
    // Moving from a heap string hands over the same buffer and leaves the source empty.
    Assert.Equal((IntPtr)buffer, (IntPtr)Module1.Chars(target));
    Assert.Equal("", Text(source));
    Make(source, "inline");
    Module1.MoveAssign(target, source);
    Assert.Equal("inline", Text(target));
    // An inline source moves its text, and target ends up with inline capacity 7.
    Assert.Equal(7u, Capacity(target));
    Assert.Equal("", Text(source));
    Module1.Destroy(target);
    Module1.Destroy(source);
  }
}
