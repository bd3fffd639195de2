/*
 * Tree node for a conditional, holding a condition subtree, the branch taken on true, the branch
 * taken on false, and the result type.
 */
using System;

namespace Jalmebex.Mee.Models.Nodes
{
    public class IfElseNode : Node
    {
        public Node Condition { get; set; }
        public Node IfTrue { get; set; }
        public Node IfFalse { get; set; }

        public IfElseNode(Node condition, Node ifTrue, Node ifFalse, Type returnType) : base(returnType)
        {
            Condition = condition;
            IfTrue = ifTrue;
            IfFalse = ifFalse;
        }
    }
}
