/*
 * Tree node for a null literal, typed object, which the operators' Validate checks accept on
 * either side.
 */
namespace Jalmebex.Mee.Models.Nodes
{
    public class NullNode : Node
    {
        public NullNode() : base(typeof(object))
        {
        }
    }
}
