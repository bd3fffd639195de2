/*
 * Tree node applying an operator to one subtree. Its type is always decimal, whatever the
 * operator.
 */
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class UnaryNode : Node
    {
        public Node Expression { get; set; }
        public IMeeOperator MeeOperator { get; set; }

        public UnaryNode(IMeeOperator meeOperator, Node expression)
            : base(typeof(decimal))
        {
            this.Expression = expression;
            this.MeeOperator = meeOperator;
        }
    }
}
