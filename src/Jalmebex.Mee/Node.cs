/*
 * Base of the formula tree. Type is the result type known before evaluation, with object standing
 * for a type known only once variables are bound.
 */
using System;

namespace Jalmebex.Mee
{
    public abstract class Node
    {
        public Type Type { get; }

        protected Node(Type type)
        {
            Type = type;
        }
    }
}
