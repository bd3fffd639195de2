/*
 * A formula ready to evaluate. The constructor parses the text (throwing if it is malformed),
 * Bind gives variables their values, and Eval walks the tree under an ExpressionContext.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalmebex.Mee.Models.Nodes;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee
{
    public class Expression
    {
        private readonly Node _root;
        private readonly ExpressionContext _context = new ExpressionContext();

        public Expression(string formula)
        {
            _root = ExpressionParser.Parse(formula);
        }

        /// <summary>
        /// Binds a value to a variable name, replacing any earlier value. The value is kept as
        /// given: a numeric string still counts as a number to the operators and functions.
        /// </summary>
        public void Bind(string name, object value)
        {
            _context.Variables[name] = value;
        }

        /// <summary>
        /// Evaluates the formula. Numbers come back as decimal, except a bare bound variable,
        /// which comes back as bound.
        /// </summary>
        public object Eval()
        {
            return Evaluate(_root);
        }

        /// <summary>
        /// Evaluates the formula and converts the result to T with Convert.ChangeType in invariant
        /// culture.
        /// </summary>
        public T Eval<T>()
        {
            return (T)Convert.ChangeType(Eval(), typeof(T), CultureInfo.InvariantCulture);
        }

        private object Evaluate(Node node)
        {
            switch (node)
            {
                case NumberNode number:
                    return number.MustRoundFlag ? MeeNumberService.Round(number.NumberValue, _context) : number.NumberValue;
                case StringNode text:
                    return text.Value;
                case BoolNode boolean:
                    return boolean.Value;
                case NullNode:
                    return null;
                case VariableNode variable:
                    return _context.Variables.TryGetValue(variable.Name, out object value)
                        ? value
                        : throw new InvalidOperationException($"Variable '{variable.Name}' is not bound.");
                case UnaryNode unary:
                    return ((AbstractBinOperator)unary.MeeOperator).Calculate(0m, Evaluate(unary.Expression), _context);
                case BinaryNode binary:
                    return ((AbstractBinOperator)binary.MeeOperator).Calculate(Evaluate(binary.LeftHandSide), Evaluate(binary.RightHandSide), _context);
                case CallFunctionNode call:
                    var args = new Dictionary<string, object>();
                    for (int i = 0; i < call.Arguments.Count; i++)
                        args[(i + 1).ToString(CultureInfo.InvariantCulture)] = Evaluate(call.Arguments[i]);
                    return call.Executer.Execute(args, _context);
                default:
                    throw new NotSupportedException($"Cannot evaluate {node.GetType().Name}.");
            }
        }
    }
}
