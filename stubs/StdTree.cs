// Stand-in for the C++ library's red-black tree members that the module's map of repositories was
// built with (not available here). Node layout: left 0, parent 4, right 8, pair 12, colour 48
// (0 red, 1 black), nil flag 49; the tree holds its head node at 4 and its count at 8.
using System;

internal partial class Module1
{
  internal static unsafe std._Tree_nod._Node* AllocateNodes(uint _Count, int __unnamed001)
  {
    // Unlike the C++ library's allocator, which checks the count against its maximum before
    // allocating, this stub multiplies the count by 52 unchecked and turns a null from @new into a
    // managed OutOfMemoryException.
    std._Tree_nod._Node* nodes = (std._Tree_nod._Node*)@new(_Count * 52u);
    if (nodes == null)
      throw new OutOfMemoryException();
    return nodes;
  }

  internal static unsafe std._Tree_nod._Node* BuyNode(std._Tree_val* self, std.pair* _Val)
  {
    std._Tree_nod._Node* node = BuyNode(self);
    try
    {
      ConstructValue((std.pair_allocator*)self, NodeValue(node), _Val);
    }
    catch
    {
      DeallocateNode((std.node_allocator*)self, node, 1u);
      throw;
    }
    return node;
  }

  internal static unsafe std._Pair_base* ConstructPairBase(std._Pair_base* self, std.wstring* _Val1, Repository* _Val2)
  {
    ConstructString((std.wstring*)self, _Val1);
    ConstructRepository((Repository*)((nint)self + 28), _Val2);
    return self;
  }

  internal static unsafe void DestroyPairBase(std._Pair_base* self)
  {
    DestroyRepository((Repository*)((nint)self + 28));
    Destroy((std.wstring*)self);
  }

  internal static unsafe std._Tree_iterator* InsertNode(std._Tree* self, std._Tree_iterator* result, std._Tree_const_iterator _Where, std._Tree_nod._Node* _Node)
  {
    std._Tree_nod._Node* head = *(std._Tree_nod._Node**)((nint)self + 4);
    std._Tree_nod._Node* where = *(std._Tree_nod._Node**)&_Where;
    std.less* comparator = (std.less*)self;
    std.wstring* key = Key(_Node);
    // The hint is taken only when the key falls strictly between its neighbours; else the place is
    // searched from the root.
    if (*(int*)((nint)self + 8) == 0)
      return LinkNode(self, result, true, head, _Node);
    if (where == *Left(head))
    {
      if (KeyLess(comparator, key, Key(where)))
        return LinkNode(self, result, true, where, _Node);
    }
    else if (where == head)
    {
      if (KeyLess(comparator, Key(*Right(head)), key))
        return LinkNode(self, result, false, *Right(head), _Node);
    }
    else
    {
      std._Tree_nod._Node* before = where;
      MovePrevious((std._Tree_unchecked_const_iterator*)&before);
      if (KeyLess(comparator, key, Key(where)) && KeyLess(comparator, Key(before), key))
      {
        if (*IsNil(*Right(before)) != 0)
          return LinkNode(self, result, false, before, _Node);
        return LinkNode(self, result, true, where, _Node);
      }
    }
    std._Tree_nod._Node* parent = head;
    bool addLeft = true;
    for (std._Tree_nod._Node* next = *RootLink(self); *IsNil(next) == 0; next = addLeft ? *Left(next) : *Right(next))
    {
      parent = next;
      addLeft = KeyLess(comparator, key, Key(next));
    }
    std._Tree_nod._Node* previous = parent;
    if (addLeft)
    {
      if (parent == *Left(head))
        return LinkNode(self, result, true, parent, _Node);
      MovePrevious((std._Tree_unchecked_const_iterator*)&previous);
    }
    if (KeyLess(comparator, Key(previous), key))
      return LinkNode(self, result, addLeft, parent, _Node);
    // The key is present: the new node goes and the result is the node that holds the key.
    DestroyValue((std.pair_allocator*)self, NodeValue(_Node));
    DeallocateNode((std.node_allocator*)self, _Node, 1u);
    *(int*)result = (int)previous;
    return result;
  }

  // Links _Node as a child of where (the head for an empty tree) and restores the red-black rules.
  internal static unsafe std._Tree_iterator* LinkNode(std._Tree* self, std._Tree_iterator* result, bool addLeft, std._Tree_nod._Node* where, std._Tree_nod._Node* _Node)
  {
    // The count at 8 is raised here with no limit; the C++ library first compares it with max_size
    // and, when the tree is full, frees the node and throws std::length_error.
    std._Tree_nod._Node* head = *(std._Tree_nod._Node**)((nint)self + 4);
    *(int*)((nint)self + 8) = *(int*)((nint)self + 8) + 1;
    *Parent(_Node) = where;
    if (where == head)
    {
      *Parent(head) = _Node;
      *Left(head) = _Node;
      *Right(head) = _Node;
    }
    else if (addLeft)
    {
      *Left(where) = _Node;
      if (where == *Left(head))
        *Left(head) = _Node;
    }
    else
    {
      *Right(where) = _Node;
      if (where == *Right(head))
        *Right(head) = _Node;
    }
    for (std._Tree_nod._Node* node = _Node; *Color(*Parent(node)) == 0;)
    {
      std._Tree_nod._Node* parent = *Parent(node);
      std._Tree_nod._Node* grand = *Parent(parent);
      bool onLeft = parent == *Left(grand);
      delegate*<std._Tree_nod._Node*, std._Tree_nod._Node**> near = onLeft ? &Left : &Right;
      delegate*<std._Tree_nod._Node*, std._Tree_nod._Node**> far = onLeft ? &Right : &Left;
      std._Tree_nod._Node* uncle = *far(grand);
      if (*Color(uncle) == 0)
      {
        *Color(parent) = 1;
        *Color(uncle) = 1;
        *Color(grand) = 0;
        node = grand;
      }
      else
      {
        if (node == *far(parent))
        {
          node = parent;
          Rotate(self, node, near, far);
        }
        *Color(*Parent(node)) = 1;
        *Color(*Parent(*Parent(node))) = 0;
        Rotate(self, *Parent(*Parent(node)), far, near);
      }
    }
    *Color(*RootLink(self)) = 1;
    *(int*)result = (int)_Node;
    return result;
  }

  // Moves the child of where on the far side up into where's place (far = Right rotates left).
  internal static unsafe void Rotate(std._Tree* self, std._Tree_nod._Node* where, delegate*<std._Tree_nod._Node*, std._Tree_nod._Node**> near, delegate*<std._Tree_nod._Node*, std._Tree_nod._Node**> far)
  {
    std._Tree_nod._Node* child = *far(where);
    *far(where) = *near(child);
    if (*IsNil(*near(child)) == 0)
      *Parent(*near(child)) = where;
    *Parent(child) = *Parent(where);
    if (where == *RootLink(self))
      *RootLink(self) = child;
    else if (where == *Left(*Parent(where)))
      *Left(*Parent(where)) = child;
    else
      *Right(*Parent(where)) = child;
    *near(child) = where;
    *Parent(where) = child;
  }

  internal static unsafe void MoveNext(std._Tree_unchecked_const_iterator* self)
  {
    std._Tree_nod._Node* node = IteratorNode(self);
    if (*IsNil(node) != 0)
      return;
    if (*IsNil(*Right(node)) == 0)
    {
      for (node = *Right(node); *IsNil(*Left(node)) == 0;)
        node = *Left(node);
    }
    else
    {
      std._Tree_nod._Node* parent;
      while (*IsNil(parent = *Parent(node)) == 0 && node == *Right(parent))
        node = parent;
      node = parent;
    }
    *(int*)self = (int)node;
  }

  internal static unsafe void MovePrevious(std._Tree_unchecked_const_iterator* self)
  {
    std._Tree_nod._Node* node = IteratorNode(self);
    if (*IsNil(node) != 0)
    {
      // From the end: the largest node.
      node = *Right(node);
    }
    else if (*IsNil(*Left(node)) == 0)
    {
      for (node = *Left(node); *IsNil(*Right(node)) == 0;)
        node = *Right(node);
    }
    else
    {
      std._Tree_nod._Node* parent;
      while (*IsNil(parent = *Parent(node)) == 0 && node == *Left(parent))
        node = parent;
      if (*IsNil(node) == 0)
        node = parent;
    }
    *(int*)self = (int)node;
  }

  internal static unsafe void DestroyTree(std._Tree* self)
  {
    EraseSubtree(self, *RootLink(self));
    FreeHead((std._Tree_val*)self);
  }
}
