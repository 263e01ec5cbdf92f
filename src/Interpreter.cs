/*
 * Parses infix arithmetic text into two parallel arrays, then evaluates them on a stack of
 * doubles. Compile walks the characters once in shunting-yard fashion. Numbers and constants go
 * straight out as a PushValue instruction plus a data value, while operators, named functions and
 * open brackets wait on a pending stack until precedence or a closing bracket releases them. Each
 * instruction is either PushValue or an index into functions, which the constructor seeds with the
 * five binary operators and unary minus before any Add call registers named functions. Execute
 * replays the instructions, taking data values in order, and demands exactly one value left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calculator
{
    /// <summary>
    /// A function on the value stack: it pops its arguments (the last one is on top) and pushes
    /// its result.
    /// </summary>
    interface IFunction
    {
        /// <summary>
        /// Compute is not told how many arguments there are; each implementation pops what it
        /// needs, and an empty stack makes Stack.Pop throw.
        /// </summary>
        void Compute(ref Stack<double> stack);
    }

    /// <summary>
    /// Compiles an infix expression into postfix streams and executes them on a value stack.
    /// </summary>
    class Interpreter
    {
        /// <summary>
        /// True when the trigonometric functions take and give degrees.
        /// </summary>
        public static bool Degrees;

        // Instructions that are no index into functions
        const int PushValue = -1;
        /// <summary>
        /// Bracket only ever sits on the pending stack and is never emitted; both markers are
        /// negative so they cannot clash with an index into functions.
        /// </summary>
        const int Bracket = -2;

        /// <summary>
        /// Digits may contain this character, which is turned into '.' before invariant parsing, so
        /// "2,5" with ',' gives 2.5; arguments are always separated by ';'.
        /// </summary>
        char decimalSeparator;
        List<IFunction> functions = new List<IFunction>();
        Dictionary<string, int> names = new Dictionary<string, int>();
        /// <summary>
        /// Looked up before names, so a constant hides a function with the same name.
        /// </summary>
        Dictionary<string, double> constants = new Dictionary<string, double>();
        Dictionary<char, int> operators = new Dictionary<char, int>();
        /// <summary>
        /// Index of the unary minus, pushed when '-' appears where an operand is expected.
        /// </summary>
        int negate;

        public Interpreter(char decimalSeparator)
        {
            this.decimalSeparator = decimalSeparator;

            // Priorities are + and - 1, * and / 2, unary minus 3, ^ 4; only ^ is
            // right-associative, so 2^3^2 is 2^9 = 512.
            operators['+'] = Register(new Binary(1, true, (x, y) => x + y));
            operators['-'] = Register(new Binary(1, true, (x, y) => x - y));
            operators['*'] = Register(new Binary(2, true, (x, y) => x * y));
            operators['/'] = Register(new Binary(2, true, (x, y) => x / y));
            operators['^'] = Register(new Binary(4, false, Math.Pow));
            negate = Register(new Negate());
        }

        /// <summary>
        /// Returns the new index; the list only grows, so earlier indexes stay valid.
        /// </summary>
        int Register(IFunction function)
        {
            functions.Add(function);
            return functions.Count - 1;
        }

        /// <summary>
        /// The value is copied into the data stream at compile time, so changing a constant later
        /// leaves already compiled expressions unchanged.
        /// </summary>
        public void Add(double value, string name)
        {
            constants[name] = value;
        }

        /// <summary>
        /// Adding a name again points it at a new index; the old function stays in the list, and
        /// already compiled expressions keep calling it.
        /// </summary>
        public void Add(IFunction function, string name)
        {
            names[name] = Register(function);
        }

        /// <summary>
        /// Turns the expression into postfix order by shunting-yard; throws on anything it cannot
        /// read. A blank expression gives 0.
        /// </summary>
        public CompiledExpression Compile(string expression)
        {
            var instructions = new List<int>();
            var data = new List<double>();
            // Operators, functions and brackets waiting for their operands
            var pending = new Stack<int>();
            // True at the start and after an operator, '(' or ';'. It decides whether '-' is unary
            // and rejects two values in a row, as in "2 3".
            bool expectOperand = true;
            int i = 0;

            while (i < expression.Length)
            {
                char c = expression[i];

                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetterOrDigit(c) || c == decimalSeparator)
                {
                    if (!expectOperand)
                        throw new FormatException("Two values with nothing between them");

                    int start = i;
                    double value;
                    if (char.IsLetter(c))
                    {
                        // A name starts with a letter and may go on with digits, so "x2" is one
                        // name.
                        while (i < expression.Length && char.IsLetterOrDigit(expression[i]))
                            i++;
                        string name = expression.Substring(start, i - start);

                        if (!constants.TryGetValue(name, out value))
                        {
                            int function;
                            if (!names.TryGetValue(name, out function))
                                throw new FormatException("Unknown name " + name);

                            // Spaces may stand between a name and its '(', but "pair 1" fails
                            // because '1' follows.
                            while (i < expression.Length && char.IsWhiteSpace(expression[i]))
                                i++;
                            if (i == expression.Length || expression[i] != '(')
                                throw new FormatException(name + " without (");

                            // The function runs when its bracket closes
                            pending.Push(function);
                            // The function waits under its own bracket; when ')' removes the
                            // bracket, the function is on top and is emitted after its arguments.
                            pending.Push(Bracket);
                            i++;
                            continue;
                        }
                    }
                    else
                    {
                        // Only an upper-case E is read as an exponent. "1.2.3" is collected whole
                        // and then fails in double.Parse.
                        while (i < expression.Length && (char.IsDigit(expression[i]) || expression[i] == decimalSeparator))
                            i++;

                        // An exponent as double.ToString writes it: 1E+20, 1E-05
                        if (i < expression.Length && expression[i] == 'E')
                        {
                            // j only looks ahead: without a digit after E, i stays on the E, so
                            // "2E" fails on the next pass as two values.
                            int j = i + 1;
                            if (j < expression.Length && (expression[j] == '+' || expression[j] == '-'))
                                j++;
                            if (j < expression.Length && char.IsDigit(expression[j]))
                            {
                                i = j;
                                while (i < expression.Length && char.IsDigit(expression[i]))
                                    i++;
                            }
                        }

                        string number = expression.Substring(start, i - start).Replace(decimalSeparator, '.');
                        value = double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }

                    instructions.Add(PushValue);
                    data.Add(value);
                    expectOperand = false;
                }
                else if (c == '(')
                {
                    if (!expectOperand)
                        throw new FormatException("Two values with nothing between them");
                    pending.Push(Bracket);
                    i++;
                }
                else if (c == ')' || c == ';')
                {
                    if (expectOperand)
                        throw new FormatException("Missing operand before " + c);

                    // Emits everything pending inside the innermost open bracket.
                    while (pending.Count > 0 && pending.Peek() != Bracket)
                        instructions.Add(pending.Pop());
                    // No bracket left means a stray closer, as in "2+3)" or a ';' outside any
                    // brackets.
                    if (pending.Count == 0)
                        throw new FormatException("Unbalanced brackets");

                    // ';' ends an argument and keeps the bracket open
                    if (c == ')')
                    {
                        pending.Pop();
                        // After the bracket is removed, a named function below it has all its
                        // arguments and is emitted now. An operator below waits for precedence or
                        // the end, as negate does in "-(1+2)".
                        if (pending.Count > 0 && pending.Peek() != Bracket && !(functions[pending.Peek()] is Operator))
                            instructions.Add(pending.Pop());
                    }
                    else
                        expectOperand = true;
                    i++;
                }
                else
                {
                    int op;
                    if (!operators.TryGetValue(c, out op))
                        throw new FormatException("Unexpected " + c);

                    // The unary minus is pushed without popping anything, because it applies to
                    // the operand that follows.
                    if (expectOperand)
                    {
                        // Only a minus can stand without a left operand
                        if (c != '-')
                            throw new FormatException("Missing operand before " + c);
                        pending.Push(negate);
                    }
                    else
                    {
                        // Between brackets, pending holds only Operators, since each named
                        // function sits under its own Bracket, so these casts hold.
                        var current = (Operator)functions[op];
                        while (pending.Count > 0 && pending.Peek() != Bracket)
                        {
                            var top = (Operator)functions[pending.Peek()];
                            // Pops while the waiting operator binds at least as tightly. In 10-4-3
                            // the first '-' is popped, giving 10 4 - 3 - = 3; in 2^3^2 equal
                            // right-associative ^ stays, giving 2 3 2 ^ ^.
                            if (top.priority < current.priority || (top.priority == current.priority && !current.isLeftToRightAssociative))
                                break;
                            instructions.Add(pending.Pop());
                        }
                        pending.Push(op);
                        expectOperand = true;
                    }
                    i++;
                }
            }

            // Ending where an operand is expected is accepted only if nothing at all was read, so
            // blank text gives 0; "2+" and a lone "-" throw.
            if (expectOperand)
            {
                if (instructions.Count > 0 || pending.Count > 0)
                    throw new FormatException("Missing operand at the end");
                instructions.Add(PushValue);
                data.Add(0);
            }

            while (pending.Count > 0)
            {
                // A leftover bracket means one was never closed, as in "(2+3".
                if (pending.Peek() == Bracket)
                    throw new FormatException("Unbalanced brackets");
                instructions.Add(pending.Pop());
            }

            return new CompiledExpression(instructions.ToArray(), data.ToArray());
        }

        /// <summary>
        /// Runs the streams and returns the one value they leave.
        /// </summary>
        public double Execute(CompiledExpression expression)
        {
            // A fresh stack for each run lets the same compiled expression be executed again.
            var stack = new Stack<double>();
            int next = 0;

            foreach (int instruction in expression.instructionStream)
            {
                // Data values are taken in the order their PushValue instructions were emitted,
                // which is the order the operands appear in the text.
                if (instruction == PushValue)
                    stack.Push(expression.dataStream[next++]);
                else
                    functions[instruction].Compute(ref stack);
            }

            if (stack.Count != 1)
                throw new InvalidOperationException("The expression leaves " + stack.Count + " values");
            return stack.Pop();
        }

        /// <summary>
        /// A binary operator: it pops the right operand, then the left one.
        /// </summary>
        private class Binary : Operator
        {
            Func<double, double, double> compute;

            public Binary(int priority, bool isLeftToRightAssociative, Func<double, double, double> compute)
                : base(priority, isLeftToRightAssociative)
            {
                this.compute = compute;
            }

            public override void Compute(ref Stack<double> stack)
            {
                // The right operand was pushed last, so it comes off first; for 10-4 compute gets
                // (10, 4) and gives 6.
                double y = stack.Pop();
                stack.Push(compute(stack.Pop(), y));
            }
        }

        /// <summary>
        /// The unary minus: above * and /, below ^, so -2^2 = -4.
        /// </summary>
        private class Negate : Operator
        {
            /// <summary>
            /// Priority 3 makes a following * or / pop it first, so -2*3 compiles to 2 negate 3 *,
            /// while ^ (4) stays above it.
            /// </summary>
            public Negate() : base(3, false) { }

            public override void Compute(ref Stack<double> stack)
            {
                stack.Push(-stack.Pop());
            }
        }
    }
}
