/*
 * Turns a formula string into one result operand in three passes. Tokenize cuts the text into
 * tokens with the factory's tokenizers. ToPostfix reorders the tokens by shunting-yard and checks
 * the grammar on the way. Evaluate runs the postfix list on an operand stack. Each pass returns
 * null on success or an error operand that ends the calculation. The passes share only lists of
 * Entry objects, which carry each token's 0-based position for messages and, for '(' and
 * functions, an argument count.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator
{
    /// <summary>
    /// Evaluates a formula with the tokenizers of a factory. Errors come back as an error operand.
    /// </summary>
    /// <remarks>
    /// The formula is tokenized again on every call (longest match first, the factory's order breaking ties),
    /// so variables are read from their providers at that time. It is then put into postfix order by precedence
    /// (high to low: ^ right-associative, unary + -, * /, + -, comparisons, !, &amp;&amp;, ||) and evaluated.
    /// </remarks>
    public class FormulaCalculator
    {
        /// <summary>
        /// Asked for its tokenizers on every Calculate call; the list order decides which tokenizer
        /// wins when several accept the same text.
        /// </summary>
        private readonly ITokenizerFactory tokenizerFactory;

        /// <summary>
        /// Creates a calculator using the tokenizers of the given factory.
        /// </summary>
        public FormulaCalculator(ITokenizerFactory tokenizerFactory)
        {
            // A null factory is rejected up front, so Tokenize can call it without a check.
            if (tokenizerFactory == null)
            {
                throw new ArgumentNullException(nameof(tokenizerFactory));
            }

            this.tokenizerFactory = tokenizerFactory;
        }

        /// <summary>
        /// Calculates the formula; returns the result operand, or an operand with <see cref="IOperand.HasError"/> set.
        /// </summary>
        public IOperand Calculate(string formula)
        {
            // Null, empty or white-space-only input is reported before tokenizing; any other text
            // yields at least one token or a tokenizing error.
            if (string.IsNullOrWhiteSpace(formula))
            {
                return Operand.ErrorOperand("The formula is empty");
            }

            // Exceptions thrown by the factory, tokenizers or operators become an error operand
            // with the exception's message instead of escaping.
            try
            {
                List<Entry> tokens;
                // Each pass fills its out list and returns null on success; a non-null result is
                // the error and is returned as it is.
                var error = this.Tokenize(formula, out tokens);
                if (error != null)
                {
                    return error;
                }

                List<Entry> postfix;
                error = ToPostfix(tokens, out postfix);
                if (error != null)
                {
                    return error;
                }

                return Evaluate(postfix);
            }
            catch (Exception ex)
            {
                return Operand.ErrorOperand(ex.Message);
            }
        }

        /// <summary>
        /// Cuts the formula into tokens. At each position the candidates are tried longest first,
        /// and for each candidate the tokenizers in list order.
        /// </summary>
        private IOperand Tokenize(string formula, out List<Entry> tokens)
        {
            tokens = new List<Entry>();
            // A null tokenizer list is treated as empty, so any non-blank formula then fails with
            // the unknown-symbol error.
            var tokenizers = this.tokenizerFactory.CreateTokenizers() ?? new List<ITokenizer>();
            // The last accepted token lets tokenizers tell contexts apart, e.g. '-' as a sign at
            // the start or after '(' but as a subtraction after an operand or ')'.
            IToken previousToken = null;
            var position = 0;

            while (position < formula.Length)
            {
                if (char.IsWhiteSpace(formula[position]))
                {
                    position++;
                    continue;
                }

                IToken token = null;
                var tokenLength = 0;
                // Candidates run from the rest of the formula down to one character, and the loop
                // stops at the first length some tokenizer accepts, so the longest token wins:
                // with the number tokenizer, "1.5+2" gives "1.5" rather than "1".
                for (int length = formula.Length - position; length > 0 && token == null; length--)
                {
                    // A token may contain white space ("[S1 SET]") but never ends with it.
                    if (char.IsWhiteSpace(formula[position + length - 1]))
                    {
                        continue;
                    }

                    var symbol = formula.Substring(position, length);
                    var end = position + length;
                    // '\0' stands for the end of the formula; tokenizers may use the following
                    // character, as the function tokenizer does when it requires '(' right after a
                    // name.
                    var trailingCharacter = end < formula.Length ? formula[end] : '\0';

                    foreach (var tokenizer in tokenizers)
                    {
                        // Within one length, the first tokenizer in list order that both accepts
                        // and creates a token wins; a null from CreateToken lets the next
                        // tokenizer try the same text.
                        if (tokenizer.IsToken(symbol, previousToken, trailingCharacter))
                        {
                            token = tokenizer.CreateToken(symbol, previousToken, trailingCharacter);
                            if (token != null)
                            {
                                tokenLength = length;
                                // Leaves only the tokenizer loop; the length loop then stops
                                // because token is no longer null.
                                break;
                            }
                        }
                    }
                }

                if (token == null)
                {
                    // Reports the text up to the next white space with a 1-based position: if
                    // nothing matches at index 2 of "2 $x", the message names '$x' at position 3.
                    // An operator in the wrong place ends here too, e.g. '*' where an operand is
                    // expected, which the binary operator tokenizer refuses.
                    return Operand.ErrorOperand(
                        $"Unknown or misplaced symbol '{GetWord(formula, position)}' at position {position + 1}");
                }

                var operand = token as IOperand;
                // A tokenizer may hand back an operand that already carries an error; it becomes
                // the result at once.
                if (operand != null && operand.HasError)
                {
                    return operand;
                }

                tokens.Add(new Entry(token, position));
                previousToken = token;
                // The matched length may include inner white space, so the next search starts
                // right after the whole token.
                position += tokenLength;
            }

            return null;
        }

        /// <summary>
        /// Orders the tokens for evaluation (shunting-yard) and checks the grammar on the way.
        /// </summary>
        private static IOperand ToPostfix(List<Entry> tokens, out List<Entry> postfix)
        {
            postfix = new List<Entry>();
            var operators = new Stack<Entry>();
            // Tracks whether the next token must start an operand (an operand, a prefix operator
            // or '(') or must follow one (a binary operator, ',' or ')'); it starts true because a
            // formula begins with an operand.
            var expectOperand = true;

            for (int i = 0; i < tokens.Count; i++)
            {
                var entry = tokens[i];
                var token = entry.Token;
                var previous = i > 0 ? tokens[i - 1].Token : null;

                // A function must be followed directly by the '(' token, which also keeps the
                // function directly under its '(' on the stack until the matching ')'.
                if (previous is FunctionOperator && !IsSpecial(token, OperatorType.OpenParenthesis))
                {
                    return Operand.ErrorOperand($"'(' expected after '{previous.Symbol}' at position {entry.Position + 1}");
                }

                if (token is IOperand)
                {
                    if (!expectOperand)
                    {
                        return MissingOperator(entry);
                    }

                    postfix.Add(entry);
                    expectOperand = false;
                }
                else if (token is UnaryOperator || token is FunctionOperator)
                {
                    if (!expectOperand)
                    {
                        return MissingOperator(entry);
                    }

                    // Prefix operators and functions wait on the stack without popping anything;
                    // expectOperand stays true for their operand, and a later binary operator or
                    // ')' moves them out.
                    operators.Push(entry);
                }
                else if (token is BinaryOperator)
                {
                    if (expectOperand)
                    {
                        return MissingOperand(entry);
                    }

                    var binary = (Operator)token;
                    // Pops stacked operators that must go first and stops at the first entry that
                    // is not an Operator: in "8-3-2" the first '-' is popped before the second is
                    // pushed, giving 8 3 - 2 -, which evaluates to 3.
                    while (operators.Count > 0 && operators.Peek().Token is Operator
                           && PopsBefore((Operator)operators.Peek().Token, binary))
                    {
                        postfix.Add(operators.Pop());
                    }

                    operators.Push(entry);
                    expectOperand = true;
                }
                else if (IsSpecial(token, OperatorType.OpenParenthesis))
                {
                    if (!expectOperand)
                    {
                        return MissingOperator(entry);
                    }

                    // A '(' counts one argument until each ',' adds one, and it records whether it
                    // opens a function's argument list.
                    entry.ArgumentCount = 1;
                    entry.IsFunctionCall = previous is FunctionOperator;
                    operators.Push(entry);
                }
                else if (IsSpecial(token, OperatorType.ArgumentSeparator))
                {
                    if (expectOperand)
                    {
                        return MissingOperand(entry);
                    }

                    // A ',' closes the current argument by sending the operators back to the
                    // nearest '(' to the output; that '(' must belong to a function, so
                    // "MAX(1,(2,3))" fails at the second ','.
                    var open = PopToOpenParenthesis(operators, postfix);
                    if (open == null || !open.IsFunctionCall)
                    {
                        return Operand.ErrorOperand($"',' outside of function parentheses at position {entry.Position + 1}");
                    }

                    open.ArgumentCount++;
                    expectOperand = true;
                }
                else if (IsSpecial(token, OperatorType.CloseParenthesis))
                {
                    if (expectOperand)
                    {
                        // An empty pair right after a function, as in "SUM()", names the function
                        // two tokens back in the message; any other ')' after an operator or '('
                        // is a missing operand.
                        return IsSpecial(previous, OperatorType.OpenParenthesis) && operators.Peek().IsFunctionCall
                            ? Operand.ErrorOperand($"'{tokens[i - 2].Token.Symbol}' needs an argument at position {entry.Position + 1}")
                            : MissingOperand(entry);
                    }

                    var open = PopToOpenParenthesis(operators, postfix);
                    if (open == null)
                    {
                        return Operand.ErrorOperand($"Unbalanced parentheses: ')' without '(' at position {entry.Position + 1}");
                    }

                    // Drops the '(' itself; for a function call, the function below it goes to the
                    // output with the count gathered by the ','s, e.g. "MAX(1, 2+3)" yields 1 2 3
                    // + MAX with two arguments.
                    operators.Pop();
                    if (open.IsFunctionCall)
                    {
                        var function = operators.Pop();
                        function.ArgumentCount = open.ArgumentCount;
                        postfix.Add(function);
                    }
                }
                else
                {
                    return Operand.ErrorOperand($"Unexpected '{token.Symbol}' at position {entry.Position + 1}");
                }
            }

            // A formula ending in an operator, a sign, ',' or '(' still expects an operand.
            if (expectOperand)
            {
                return Operand.ErrorOperand("Missing operand at the end of the formula");
            }

            // Remaining operators follow in stack order; any leftover entry that is not an
            // Operator is reported as an unclosed '('.
            while (operators.Count > 0)
            {
                var entry = operators.Pop();
                if (!(entry.Token is Operator))
                {
                    return Operand.ErrorOperand($"Unbalanced parentheses: '(' at position {entry.Position + 1} is not closed");
                }

                postfix.Add(entry);
            }

            return null;
        }

        /// <summary>
        /// Evaluates the postfix tokens. Each operator gets its own operands, leftmost first.
        /// </summary>
        private static IOperand Evaluate(List<Entry> postfix)
        {
            var operands = new Stack<IOperand>();

            foreach (var entry in postfix)
            {
                var operand = entry.Token as IOperand;
                if (operand != null)
                {
                    operands.Push(operand);
                    continue;
                }

                var op = (Operator)entry.Token;
                // Unary operators take one operand, binary operators two, and functions the count
                // stored at their ')'.
                var count = op is UnaryOperator ? 1 : op is BinaryOperator ? 2 : entry.ArgumentCount;
                if (operands.Count < count)
                {
                    return Operand.ErrorOperand($"Missing operand for '{op.Symbol}'");
                }

                var arguments = new IOperand[count];
                // Filling the array from the end puts the operands in formula order: for "8-3" the
                // 3 is popped into slot 1 and the 8 into slot 0.
                for (int i = count - 1; i >= 0; i--)
                {
                    arguments[i] = operands.Pop();
                }

                var result = op.Evaluate(arguments);
                // The first operator that reports an error ends the evaluation with that error.
                if (result.HasError)
                {
                    return result;
                }

                operands.Push(result);
            }

            // A well-formed postfix list leaves exactly one operand, the result.
            if (operands.Count != 1)
            {
                return Operand.ErrorOperand("Too many operands: an operator is missing");
            }

            return operands.Pop();
        }

        /// <summary>
        /// True when the stacked operator must be evaluated before the incoming binary operator.
        /// </summary>
        private static bool PopsBefore(Operator stacked, Operator incoming)
        {
            var stackedPrecedence = GetPrecedence(stacked);
            var incomingPrecedence = GetPrecedence(incoming);

            // Equal precedence pops the stacked operator, except when the incoming one is '^':
            // "2^3^2" keeps both '^' on the stack and yields 2 3 2 ^ ^, i.e. 2^9 = 512.
            return stackedPrecedence > incomingPrecedence
                   || (stackedPrecedence == incomingPrecedence && incoming.OperatorType != OperatorType.Power);
        }

        /// <summary>
        /// Binding strength, higher binds tighter.
        /// </summary>
        private static int GetPrecedence(Operator op)
        {
            // Power above the signs makes "-2^2" give 2 2 ^ -, i.e. -4; '!' below the comparisons
            // makes "!1>2" negate the whole comparison.
            switch (op.OperatorType)
            {
                case OperatorType.Power:
                    return 7;
                case OperatorType.Positive:
                case OperatorType.Negative:
                    return 6;
                case OperatorType.Multiply:
                case OperatorType.Divide:
                    return 5;
                case OperatorType.Add:
                case OperatorType.Subtract:
                    return 4;
                case OperatorType.Greater:
                case OperatorType.GreaterOrEqual:
                case OperatorType.Less:
                case OperatorType.LessOrEqual:
                case OperatorType.Equal:
                case OperatorType.NotEqual:
                    return 3;
                case OperatorType.Not:
                    return 2;
                case OperatorType.And:
                    return 1;
                case OperatorType.Or:
                    return 0;
                default:
                    // Operator types not listed fall back to the sign level for unary operators
                    // and to the additive level for the rest.
                    return op is UnaryOperator ? 6 : 4;
            }
        }

        /// <summary>
        /// Moves operators to the output up to the nearest '(' and returns that '(' (left on the stack), or null.
        /// </summary>
        private static Entry PopToOpenParenthesis(Stack<Entry> operators, List<Entry> postfix)
        {
            // Stops at the nearest '(' without removing it, so the caller decides whether to pop
            // it.
            while (operators.Count > 0)
            {
                var top = operators.Peek();
                if (IsSpecial(top.Token, OperatorType.OpenParenthesis))
                {
                    return top;
                }

                postfix.Add(operators.Pop());
            }

            return null;
        }

        private static bool IsSpecial(IToken token, OperatorType operatorType)
        {
            var special = token as SpecialOperator;
            return special != null && special.OperatorType == operatorType;
        }

        private static IOperand MissingOperator(Entry entry)
        {
            return Operand.ErrorOperand($"Missing operator before '{entry.Token.Symbol}' at position {entry.Position + 1}");
        }

        private static IOperand MissingOperand(Entry entry)
        {
            return Operand.ErrorOperand($"Missing operand before '{entry.Token.Symbol}' at position {entry.Position + 1}");
        }

        /// <summary>
        /// Takes the text from position up to the next white space or the end, only for error
        /// messages.
        /// </summary>
        private static string GetWord(string formula, int position)
        {
            var end = position;
            while (end < formula.Length && !char.IsWhiteSpace(formula[end]))
            {
                end++;
            }

            return formula.Substring(position, end - position);
        }

        /// <summary>
        /// A token with its position in the formula; for '(' and functions also the number of arguments,
        /// and for '(' whether it opens a function's argument list.
        /// </summary>
        private sealed class Entry
        {
            public Entry(IToken token, int position)
            {
                this.Token = token;
                this.Position = position;
            }

            public IToken Token { get; }

            public int Position { get; }

            /// <summary>
            /// For a '(' the arguments seen so far, starting at 1; for a function the final count
            /// copied at its ')'.
            /// </summary>
            public int ArgumentCount { get; set; }

            public bool IsFunctionCall { get; set; }
        }
    }
}
