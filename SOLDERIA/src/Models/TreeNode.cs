/*
 * A generic tree in which each node owns a value and an ordered child list. Children are created
 * only through AddChild, which also sets their Parent. Traverse visits values depth-first, parent
 * before children, and Flatten yields them in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SOLDERIA.Models
{
    /// <summary>
    /// strom, pouze pro lepsi orientaci v podstatnych datech apy
    /// </summary>
    /// <typeparam name="T">typ ukladany do treenodu, defautne NodeItem</typeparam>
    public class TreeNode<T>
    {
        private readonly T _value;
        private readonly List<TreeNode<T>> _children = new List<TreeNode<T>>();

        public TreeNode(T value)  { _value = value; }

        public TreeNode<T> this[int i] {  get { return _children[i]; } }

        public TreeNode<T> Parent { get; private set; }

        public T Value { get { return _value; } }

        public ReadOnlyCollection<TreeNode<T>> Children {  get { return _children.AsReadOnly(); } }

        public TreeNode<T> AddChild(T value)
        {
            var node = new TreeNode<T>(value) { Parent = this };
            _children.Add(node);
            return node;
        }

        public TreeNode<T>[] AddChildren(params T[] values)
        {
            return values.Select(AddChild).ToArray();
        }

        public bool RemoveChild(TreeNode<T> node)
        {
            // Removal leaves the removed node's Parent pointing here.
            return _children.Remove(node);
        }

        public void Traverse(Action<T> action)
        {
            action(Value);
            foreach (var child in _children)
                child.Traverse(action);
        }

        public IEnumerable<T> Flatten()
        {
            // Union drops repeated values using T's equality, so two nodes holding equal values
            // appear once: values 1, 2, 1 flatten to 1, 2.
            return new[] { Value }.Union(_children.SelectMany(x => x.Flatten()));
        }
    }
}
