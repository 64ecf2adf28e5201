/*
 * Exercises the module's red-black tree map through raw pointers. NewTree allocates and constructs
 * a tree. Insert builds a key and repository pair, inserts it at End or at a hint node, destroys
 * its temporaries and returns the node that the result iterator names. The tests walk the tree
 * with End, DecrementIterator and Increment, check that a repeated key keeps its first value, and
 * check the red-black rules after many hinted inserts. Each test destroys the map and deletes the
 * tree it allocated.
 */
using System.Collections.Generic;
using Xunit;

public unsafe class MapTests
{
  /// <summary>
  /// The head node pointer sits at byte offset 4; Left of the head is the smallest node, as the
  /// walk test asserts.
  /// </summary>
  private static std._Tree_nod._Node* Head(std._Tree* tree) => *(std._Tree_nod._Node**)((byte*)tree + 4);

  private static int Count(std._Tree* tree) => *(int*)((byte*)tree + 8);

  private static std._Tree* NewTree()
  {
    // 12 bytes cover the head pointer at offset 4 and the count at offset 8.
    std._Tree* tree = (std._Tree*)Module1.@new(12u);
    std.less comparator;
    Module1.ConstructTreeValue((std._Tree_val*)tree, &comparator, null);
    return tree;
  }

  // Inserts key with a new repository, using hint (null for End); gives the node the result names.
  private static std._Tree_nod._Node* Insert(std._Tree* tree, string key, std._Tree_nod._Node* hint, Repository* repository = null)
  {
    std.wstring* name = stackalloc std.wstring[1];
    Repository* made = stackalloc Repository[1];
    std.pair* pair = stackalloc std.pair[1];
    std._Tree_const_iterator where;
    std._Tree_iterator result;
    StringTests.Make(name, key);
    Module1.ConstructRepository(made);
    Module1.ConstructPair(pair, name, made);
    // A null hint means inserting at End.
    if (hint == null)
      Module1.End(tree, (std._Tree_iterator*)&where);
    else
      *(std._Tree_nod._Node**)&where = hint;
    Module1.InsertAt(tree, &result, where, pair);
    // Copy-constructs into the caller's storage before made is destroyed, so the caller can
    // compare the repositories afterwards.
    if (repository != null)
      Module1.ConstructRepository(repository, made);
    // Temporaries are destroyed in reverse order of construction.
    Module1.DestroyPair(pair);
    Module1.DestroyRepository(made);
    Module1.Destroy(name);
    return *(std._Tree_nod._Node**)&result;
  }

  private static string KeyOf(std._Tree_nod._Node* node) => StringTests.Text(Module1.Key(node));

  [Fact]
  public void InsertsWithHintsAndWalksInKeyOrder()
  {
    std._Tree* tree = NewTree();
    std._Tree_nod._Node* first = Insert(tree, "m", null);
    Insert(tree, "c", null);
    // The hint is just a suggestion: "x" and "a" do not belong beside "m", yet the walks below
    // still show key order.
    Insert(tree, "x", first);
    Insert(tree, "a", first);
    Insert(tree, "p", null);
    Assert.Equal(5, Count(tree));
    var backward = new List<string>();
    std._Tree_const_iterator it;
    Module1.End(tree, (std._Tree_iterator*)&it);
    // Five decrements from End visit the keys in descending order.
    for (int i = 0; i < 5; i++)
    {
      Module1.DecrementIterator((std._Tree_iterator*)&it);
      backward.Add(KeyOf(*(std._Tree_nod._Node**)&it));
    }
    Assert.Equal(new[] { "x", "p", "m", "c", "a" }, backward);
    // After reaching the smallest key, the iterator equals the head's left link.
    Assert.Equal((nint)(*Module1.Left(Head(tree))), *(nint*)&it);
    var forward = new List<string>();
    std._Tree_const_iterator end;
    Module1.End(tree, (std._Tree_iterator*)&end);
    for (; !Module1.IteratorEquals(&it, &end); Module1.Increment(&it))
      forward.Add(KeyOf(*(std._Tree_nod._Node**)&it));
    Assert.Equal(new[] { "a", "c", "m", "p", "x" }, forward);
    Module1.DestroyMap((std.map*)tree);
    Module1.delete(tree);
  }

  [Fact]
  public void RepeatedKeyKeepsTheFirstValue()
  {
    std._Tree* tree = NewTree();
    Repository* kept = stackalloc Repository[2];
    std._Tree_nod._Node* node = Insert(tree, "name", null, kept);
    Insert(tree, "other", null);
    // The repeated key returns the existing node and the count stays at 2.
    std._Tree_nod._Node* again = Insert(tree, "name", null, kept + 1);
    Assert.Equal((nint)node, (nint)again);
    Assert.Equal(2, Count(tree));
    // The node's stored value matches the first repository, and the second differs, so the map
    // kept the first value.
    Assert.Equal(*(int*)kept, *(int*)((byte*)node + 12 + 28));
    Assert.NotEqual(*(int*)kept, *(int*)(kept + 1));
    Module1.DestroyRepository(kept);
    Module1.DestroyRepository(kept + 1);
    Module1.DestroyMap((std.map*)tree);
    Module1.delete(tree);
  }

  // Black nodes on every path below node, checking that no red node has a red child.
  private static int BlackHeight(std._Tree_nod._Node* node)
  {
    // Nil leaves count as one black node; color 0 is red and 1 is black.
    if (*Module1.IsNil(node) != 0)
      return 1;
    std._Tree_nod._Node* left = *Module1.Left(node);
    std._Tree_nod._Node* right = *Module1.Right(node);
    if (*Module1.Color(node) == 0)
      Assert.True(*Module1.Color(left) == 1 && *Module1.Color(right) == 1, "red node with a red child");
    int height = BlackHeight(left);
    Assert.Equal(height, BlackHeight(right));
    // Adds 1 only when node is black.
    return height + *Module1.Color(node);
  }

  [Fact]
  public void RedBlackRulesHoldAfterRotations()
  {
    std._Tree* tree = NewTree();
    for (int i = 0; i < 40; i++)
      Insert(tree, (i * 7 % 40).ToString("D2"), i % 3 == 0 ? null : *Module1.Left(Head(tree)));
    Assert.Equal(40, Count(tree));
    std._Tree_nod._Node* root = *Module1.RootLink(tree);
    // The root must be black.
    Assert.Equal(1, *Module1.Color(root));
    BlackHeight(root);
    Assert.Equal("00", KeyOf(*Module1.Left(Head(tree))));
    Assert.Equal("39", KeyOf(*Module1.RightmostLink(tree)));
    Module1.DestroyMap((std.map*)tree);
    Module1.delete(tree);
  }
}
