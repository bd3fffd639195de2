/*
 * Describes one overload of a formula function: its name, the argument types it accepts, the type
 * it returns and how many arguments it takes.
 */
using System;

namespace Jalmebex.Mee
{
    public class MeeFunction
    {
        public string Name { get; }
        public Type[] ArgumentTypes { get; }
        public Type ReturnType { get; }

        /// <summary>
        /// The number of arguments, or -1 for any number, each of the first argument type.
        /// </summary>
        public int ArgumentCount { get; }

        public MeeFunction(string name, Type[] argumentTypes, Type returnType, int argumentCount)
        {
            Name = name;
            ArgumentTypes = argumentTypes;
            ReturnType = returnType;
            ArgumentCount = argumentCount;
        }
    }
}
