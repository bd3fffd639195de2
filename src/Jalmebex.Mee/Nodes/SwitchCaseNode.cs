/*
 * Tree node for a multi-way choice, holding the tested expression, a list of further expression
 * subtrees in VarResultExpression, a default expression, and the result type.
 */
using System;
using System.Collections.Generic;

namespace Jalmebex.Mee.Models.Nodes
{
    public class SwitchCaseNode : Node
    {
        public Node ConditionExpression { get; set; }

        public List<Node> VarResultExpression { get; set; }

        public Node DefaultExpression { get; set; }

        public SwitchCaseNode(Node conditionExpression, List<Node> varResultExpression, Node defaultExpression, Type returnType) : base(returnType)
        {
            ConditionExpression = conditionExpression;
            VarResultExpression = varResultExpression;
            DefaultExpression = defaultExpression;
        }
    }
}
