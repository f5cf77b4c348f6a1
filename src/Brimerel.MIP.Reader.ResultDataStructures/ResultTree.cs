using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// A calculation of a step, as the result tree holds it
    /// </summary>
    public interface ICalculation
    {
        ResultItem Item { get; }

        bool Calculate();
    }

    /// <summary>
    /// The steps of a protocol with their calculations; the root node has no step
    /// </summary>
    public class ResultTree
    {
        public ResultTreeNode Root { get; } = new ResultTreeNode();

        /// <summary>
        /// Visits the nodes, each parent before its children, and returns the first result that is not null
        /// </summary>
        public T TraverseTree<T>(Func<ResultTreeNode, T> func) where T : class
        {
            return Traverse(Root, func);
        }

        private static T Traverse<T>(ResultTreeNode node, Func<ResultTreeNode, T> func) where T : class
        {
            var result = func(node);
            for (var i = 0; result == null && i < node.Children.Count; i++)
            {
                result = Traverse(node.Children[i], func);
            }

            return result;
        }
    }

    public class ResultTreeNode
    {
        public Step Step { get; set; }
        public ICalculation Calculation { get; set; }
        public ResultTreeNode Parent { get; set; }
        public List<ResultTreeNode> Children { get; } = new List<ResultTreeNode>();

        /// <summary>
        /// Adds a child node for a step and its calculation
        /// </summary>
        public ResultTreeNode Add(Step step, ICalculation calculation)
        {
            var node = new ResultTreeNode { Step = step, Calculation = calculation, Parent = this };
            Children.Add(node);
            return node;
        }
    }
}
