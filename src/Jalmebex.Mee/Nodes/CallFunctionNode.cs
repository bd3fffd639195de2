/*
 * Tree node for a function call, holding the name, the argument subtrees, the declared return
 * type, and the IMeeFunction whose Execute produces the result.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee.Models.Nodes
{
    public class CallFunctionNode : Node
    {
        public string FunctionName { get; set; }
        public IMeeFunction Executer { get; set; }
        public List<Node> Arguments { get; set; }
        public CallFunctionNode(string functionName, List<Node> arguments, Type returnType, IMeeFunction executer)
            : base(returnType)
        {
            FunctionName = functionName;
            Arguments = arguments;
            Executer = executer;
        }
    }
}
