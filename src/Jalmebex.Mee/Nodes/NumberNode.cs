/*
 * Tree node for a numeric literal, always typed decimal, carrying the value and a MustRoundFlag
 * set by its creator.
 */
using System;
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class NumberNode : Node
    {
        public decimal NumberValue { get; set; }
        public bool MustRoundFlag { get; set; }

        public NumberNode(decimal numberValue, Boolean mustRoundFlag)
            : base(typeof(decimal))
        {
            NumberValue = numberValue;
            MustRoundFlag = mustRoundFlag;
        }
    }
}
