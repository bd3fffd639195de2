/*
 * Tree node for a two-operand expression, holding the operator to apply and both child subtrees,
 * with a result type given by whoever builds it.
 */
using System;
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class BinaryNode : Node
    {
        public Node LeftHandSide { get; set; }
        public Node RightHandSide { get; set; }
        public IMeeOperator MeeOperator { get; set; }


        public BinaryNode(IMeeOperator meeOperator, Node leftHandSide, Node rightHandSide, Type type)
            : base(type)
        {
            this.MeeOperator = meeOperator;
            this.LeftHandSide = leftHandSide;
            this.RightHandSide = rightHandSide;
        }
    }
}
