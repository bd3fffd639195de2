/*
 * Turns formula text into a tree of Mee nodes: numbers, quoted strings, true/false, null,
 * variables, parentheses, unary minus, the binary operators ^ * / % + - >= < and calls of the
 * IMeeFunction implementations in this assembly. Operands are type-checked with the operators'
 * Validate and the functions' declared argument types, and any malformed formula throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Models.Nodes;
using Jalmebex.Mee.Models.Operators.Binary;

namespace Jalmebex.Mee
{
    /// <summary>
    /// Each instance owns one formula and a cursor, _pos, that every Peek, Accept and read moves
    /// forward. Parse creates an instance, uses it for a single pass and then drops it.
    /// </summary>
    internal class ExpressionParser
    {
        // Unary minus binds tighter than * and looser than ^, so -2^2 is -(2^2).
        private const int UnaryPrecedence = 4;

        /// <summary>
        /// This one instance has two roles. In Operators it is binary minus at precedence 2.
        /// ParseUnary also uses it as unary minus, parsing the operand at UnaryPrecedence instead,
        /// and Expression evaluates that unary minus as 0 - operand.
        /// </summary>
        private static readonly MinusOperator Negate = new MinusOperator("-", 2, Association.Left);

        // Longest symbols first, so ">=" is tried before any one-character operator.
        private static readonly AbstractBinOperator[] Operators =
        {
            new GeOperator(">=", 1, Association.Left),
            new LtOperator("<", 1, Association.Left),
            new PlusOperator("+", 2, Association.Left),
            Negate,
            new MulOperator("*", 3, Association.Left),
            new DivOperator("/", 3, Association.Left),
            new RemainderOperator("%", 3, Association.Left),
            new PowerOperator("^", 5, Association.Right),
        };

        /// <summary>
        /// The table is built on first use and then shared by every parse. Lookups ignore case, so
        /// "MAX" and "max" reach the same overload list.
        /// </summary>
        private static readonly Lazy<Dictionary<string, List<(MeeFunction Info, IMeeFunction Function)>>> Functions =
            new Lazy<Dictionary<string, List<(MeeFunction, IMeeFunction)>>>(LoadFunctions);

        private readonly string _text;
        /// <summary>
        /// Zero-based index of the next unread character. It only moves forward.
        /// </summary>
        private int _pos;

        private ExpressionParser(string text)
        {
            _text = text;
        }

        public static Node Parse(string formula)
        {
            // A null formula throws ArgumentNullException. Every other malformed input throws
            // FormatException through Error.
            ArgumentNullException.ThrowIfNull(formula);

            var parser = new ExpressionParser(formula);
            Node node = parser.ParseBinary(0);
            // Peek skips trailing white space, so "1 + 2  " is accepted. Leftover text such as "1
            // 2" stops with '2' still unread and throws.
            if (parser.Peek() != '\0')
                throw parser.Error($"unexpected '{parser.Peek()}'");

            return node;
        }

        /// <summary>
        /// Only non-abstract classes with a public parameterless constructor are created. Each one
        /// is created once, and that single instance serves all the overloads it lists.
        /// </summary>
        private static Dictionary<string, List<(MeeFunction, IMeeFunction)>> LoadFunctions()
        {
            var functions = new Dictionary<string, List<(MeeFunction, IMeeFunction)>>(StringComparer.OrdinalIgnoreCase);
            var types = typeof(ExpressionParser).Assembly.GetTypes()
                .Where(t => typeof(IMeeFunction).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);

            foreach (Type type in types)
            {
                var function = (IMeeFunction)Activator.CreateInstance(type);
                foreach (MeeFunction info in function.GetInfo())
                {
                    if (!functions.TryGetValue(info.Name, out var overloads))
                        functions[info.Name] = overloads = new List<(MeeFunction, IMeeFunction)>();
                    overloads.Add((info, function));
                }
            }

            return functions;
        }

        /// <summary>
        /// This is precedence climbing. For "2 - 3 - 4", left-associative '-' parses its right side
        /// at precedence 3, which stops before the second '-', so the result is (2 - 3) - 4.
        /// Right-associative '^' keeps precedence 5, so "2^3^2" becomes 2^(3^2).
        /// </summary>
        private Node ParseBinary(int minPrecedence)
        {
            Node left = ParseUnary();
            AbstractBinOperator op;
            while ((op = PeekOperator()) != null && op.Precedence >= minPrecedence)
            {
                // PeekOperator has already skipped the white space, so adding the symbol's length
                // lands just past it.
                _pos += op.Op.Length;
                Node right = ParseBinary(op.Association == Association.Left ? op.Precedence + 1 : op.Precedence);
                // Types are checked here at parse time. An unbound variable has type object and
                // passes through Validate.
                Type type = op.Validate(left.Type, right.Type)
                    ?? throw Error($"operator '{op.Op}' cannot be applied to {left.Type.Name} and {right.Type.Name}");
                left = new BinaryNode(op, left, right, type);
            }

            return left;
        }

        private Node ParseUnary()
        {
            if (!Accept('-'))
                return ParsePrimary();

            // Precedence 4 lets the operand take in '^' but stops before '*'. So "-2^2" is -(2^2)
            // and "-2*3" is (-2)*3. A second '-' nests again through ParseUnary.
            Node operand = ParseBinary(UnaryPrecedence);
            // The left type is fixed to decimal because evaluation passes 0m as the left operand.
            if (Negate.Validate(typeof(decimal), operand.Type) == null)
                throw Error($"unary '-' cannot be applied to {operand.Type.Name}");

            return new UnaryNode(Negate, operand);
        }

        private Node ParsePrimary()
        {
            char c = Peek();
            if (Accept('('))
            {
                Node inner = ParseBinary(0);
                Expect(')');
                return inner;
            }

            // A leading '.' is allowed, so ".5" reads as 0.5.
            if (char.IsDigit(c) || c == '.')
                return ParseNumber();

            if (c == '"' || c == '\'')
                return ParseString(c);

            if (char.IsLetter(c) || c == '_')
            {
                string name = ReadIdentifier();
                // A name followed by '(' is always a call, so "true(1)" is looked up as a
                // function. Otherwise the keywords match in any case.
                if (Accept('('))
                    return ParseCall(name);
                if (name.Equals("true", StringComparison.OrdinalIgnoreCase))
                    return new BoolNode(true);
                if (name.Equals("false", StringComparison.OrdinalIgnoreCase))
                    return new BoolNode(false);
                if (name.Equals("null", StringComparison.OrdinalIgnoreCase))
                    return new NullNode();
                return new VariableNode(name);
            }

            throw Error(c == '\0' ? "unexpected end of formula" : $"unexpected '{c}'");
        }

        private Node ParseNumber()
        {
            int start = _pos;
            // All digits and dots are consumed together. "1.2.3" therefore fails as one invalid
            // number. A sign is never part of a literal, because minus is handled by ParseUnary.
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                _pos++;

            string literal = _text.Substring(start, _pos - start);
            if (!decimal.TryParse(literal, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal value))
                throw Error($"invalid number '{literal}'");

            // The false flag means a literal is returned unrounded, even when
            // ExpressionContext.Decimals is set.
            return new NumberNode(value, false);
        }

        // A quote inside the string is written twice, as in 'it''s'.
        private Node ParseString(char quote)
        {
            // Skip the opening quote. The other kind of quote is ordinary text, as in "it's".
            _pos++;
            var text = new System.Text.StringBuilder();
            while (true)
            {
                if (_pos >= _text.Length)
                    throw Error("unterminated string");
                char c = _text[_pos++];
                if (c == quote)
                {
                    // The doubled quote is skipped here, and the append below adds one quote
                    // character.
                    if (_pos < _text.Length && _text[_pos] == quote)
                        _pos++;
                    else
                        return new StringNode(text.ToString());
                }
                text.Append(c);
            }
        }

        private Node ParseCall(string name)
        {
            var arguments = new List<Node>();
            // "f()" yields zero arguments. A trailing comma, as in "f(1,)", fails inside
            // ParseBinary.
            if (!Accept(')'))
            {
                do
                {
                    arguments.Add(ParseBinary(0));
                }
                while (Accept(','));
                Expect(')');
            }

            // Arguments are parsed before the lookup, so an unknown name is reported at the
            // position after ')'.
            if (!Functions.Value.TryGetValue(name, out var overloads))
                throw Error($"unknown function '{name}'");

            // Overloads are tried in list order, and the first one that accepts the arguments
            // wins.
            foreach (var (info, function) in overloads)
            {
                if (Accepts(info, arguments))
                    return new CallFunctionNode(info.Name, arguments, info.ReturnType, function);
            }

            throw Error($"no overload of '{name}' takes these {arguments.Count} argument(s)");
        }

        // An argument fits when either its type or the declared type is object, or they are equal.
        private static bool Accepts(MeeFunction info, List<Node> arguments)
        {
            // An ArgumentCount of -1 accepts any count, including zero.
            if (info.ArgumentCount != -1 && info.ArgumentCount != arguments.Count)
                return false;

            for (int i = 0; i < arguments.Count; i++)
            {
                // The index is clamped to the last declared type. With ArgumentTypes {decimal} and
                // three arguments, each argument is checked against decimal.
                Type declared = info.ArgumentTypes[Math.Min(i, info.ArgumentTypes.Length - 1)];
                Type actual = arguments[i].Type;
                if (declared != typeof(object) && actual != typeof(object) && declared != actual)
                    return false;
            }

            return true;
        }

        private string ReadIdentifier()
        {
            int start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                _pos++;

            return _text.Substring(start, _pos - start);
        }

        private AbstractBinOperator PeekOperator()
        {
            Peek();
            // This only looks and does not consume. An operator is looked for only after an
            // operand, so a '-' found here is binary minus.
            return Operators.FirstOrDefault(o => string.CompareOrdinal(_text, _pos, o.Op, 0, o.Op.Length) == 0);
        }

        // Skips white space and returns the next character, or '\0' at the end.
        private char Peek()
        {
            // This advances _pos past white space, and callers rely on that even though nothing is
            // consumed.
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;

            return _pos < _text.Length ? _text[_pos] : '\0';
        }

        private bool Accept(char c)
        {
            if (Peek() != c)
                return false;

            _pos++;
            return true;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
                throw Error($"expected '{c}'");
        }

        /// <summary>
        /// The error is returned rather than thrown, so callers write "throw Error(...)". The
        /// position reported is _pos after any skipped white space.
        /// </summary>
        private FormatException Error(string message)
        {
            return new FormatException($"Invalid formula \"{_text}\": {message} at position {_pos}.");
        }
    }
}
