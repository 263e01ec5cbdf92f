/*
 * Checks Interpreter through text compiled and run by a fresh instance that knows the constant pi
 * and a two-argument function pair. The tests cover precedence and associativity, the decimal
 * separator and exponent form, argument order, blank input, and text that must fail to compile.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Calculator.Tests
{
    public class InterpreterTests
    {
        /// <summary>
        /// Pushes first * 10 + second, so the order of its two arguments shows.
        /// </summary>
        private class Pair : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double second = stack.Pop();
                double first = stack.Pop();
                stack.Push(first * 10 + second);
            }
        }

        /// <summary>
        /// A new Interpreter for each call keeps registrations from leaking between tests.
        /// </summary>
        static double Evaluate(string text, char decimalSeparator = '.')
        {
            var interpreter = new Interpreter(decimalSeparator);
            interpreter.Add(Math.PI, "pi");
            interpreter.Add(new Pair(), "pair");
            return interpreter.Execute(interpreter.Compile(text));
        }

        [Fact]
        public void EvaluatesAnExpressionWithAConstant()
        {
            Assert.Equal(2 * Math.PI + 1.5, Evaluate("2*pi + 3/2"), 12);
        }

        [Theory]
        [InlineData("2+3*4", 14)]
        [InlineData("(2+3)*4", 20)]
        [InlineData("2^3^2", 512)]
        [InlineData("10-4-3", 3)]
        [InlineData("-3", -3)]
        [InlineData("2*-3", -6)]
        [InlineData("-(1+2)", -3)]
        [InlineData("-2^2", -4)]
        public void FollowsPrecedenceAndAssociativity(string text, double expected)
        {
            Assert.Equal(expected, Evaluate(text));
        }

        [Fact]
        public void ReadsTheDecimalSeparatorAndTheExponentForm()
        {
            Assert.Equal(2.5, Evaluate("2,5", ','));
            Assert.Equal(1e20, Evaluate("1E+20"));
            Assert.Equal(1e-5, Evaluate("1E-05"));
        }

        [Fact]
        public void PushesFunctionArgumentsInOrder()
        {
            // With ',' as the separator, "1,5" is 1.5 and ';' separates the arguments, so pair
            // gives 1.5 * 10 + 2 = 17.
            Assert.Equal(17, Evaluate("pair(1,5; 2)", ','));
        }

        [Fact]
        public void GivesZeroForBlankInput()
        {
            // Blank text compiles to a single pushed 0.
            Assert.Equal(0, Evaluate("  "));
        }

        [Theory]
        [InlineData("pie")]
        [InlineData("(2+3")]
        [InlineData("2+3)")]
        [InlineData("2+")]
        [InlineData("*3")]
        [InlineData("2 3")]
        [InlineData("pair 1")]
        [InlineData("pair()")]
        public void RejectsWhatItCannotRead(string text)
        {
            // Each of these throws a FormatException inside Compile before anything runs.
            Assert.ThrowsAny<Exception>(() => Evaluate(text));
        }
    }
}
