namespace Peltania.Electronics
{
    using System.Collections.Generic;

    /// <summary>
    /// A node of a tree holding a value and its child nodes.
    /// </summary>
    public class TreeNode<T>
    {
        /// <summary>
        /// Initialize a leaf holding the value.
        /// </summary>
        public TreeNode(T value)
        {
            this.Value = value;
            this.Children = new List<TreeNode<T>>();
        }

        /// <summary>
        /// Gets the value held by this node.
        /// </summary>
        public T Value { get; private set; }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public List<TreeNode<T>> Children { get; private set; }

        /// <summary>
        /// Adds a child node.
        /// </summary>
        public void AddChild(TreeNode<T> child)
        {
            this.Children.Add(child);
        }
    }
}
