/*
 * Tree node for a boolean literal, always typed bool.
 */
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class BoolNode : Node
    {
        public bool Value { get; set; }

        public BoolNode(bool value)
            : base(typeof(bool))
        {
            Value = value;
        }
    }
}
