/*
 * Tree node for a string literal, always typed string.
 */
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class StringNode : Node
    {
        public string Value { get; set; }

        public StringNode(string value)
            : base(typeof(string))
        {
            Value = value;
        }
    }
}
