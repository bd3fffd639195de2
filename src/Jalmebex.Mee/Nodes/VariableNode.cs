/*
 * Tree node naming a variable, typed object, which the operator type checks accept in place of any
 * type.
 */
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class VariableNode : Node
    {
        public string Name;

        public VariableNode(string name)
            : base(typeof(object))
        {
            Name = name;
        }
    }
}
