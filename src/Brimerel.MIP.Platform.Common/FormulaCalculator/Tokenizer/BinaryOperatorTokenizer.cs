/*
 * Maps the five arithmetic symbols to binary operator types and accepts them only where the
 * previous token completes an operand. A '+' or '-' at the start or after an operator, '(' or ','
 * is left to the sign tokenizer. IsToken and Create share one symbol table, and a subclass can
 * supply its own operator object through CreateBinaryOperator.
 */
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises the arithmetic operators <c>+ - * / ^</c> after an operand or ')'.
    /// </summary>
    public class BinaryOperatorTokenizer : Tokenizer<BinaryOperator>
    {
        /// <summary>
        /// True for an arithmetic operator after an operand or ')'.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            OperatorType operatorType;
            // Context decides: '-' after an operand or ')' is accepted here as a subtraction; at
            // the start or after '(' it is refused.
            return TryGetOperatorType(symbol, out operatorType) && !IsOperandExpected(previousToken);
        }

        /// <summary>
        /// Creates the operator through <see cref="CreateBinaryOperator"/>.
        /// </summary>
        protected override BinaryOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            OperatorType operatorType;
            // Rechecks the symbol and returns null for anything else, which the tokenizing loop
            // treats as no match; the previous token is checked only in IsToken.
            return TryGetOperatorType(symbol, out operatorType) ? this.CreateBinaryOperator(operatorType, symbol) : null;
        }

        /// <summary>
        /// Creates the operator; override to use a subclass.
        /// </summary>
        protected virtual BinaryOperator CreateBinaryOperator(OperatorType operatorType, string symbol)
        {
            return new BinaryOperator(operatorType, symbol);
        }

        private static bool TryGetOperatorType(string symbol, out OperatorType operatorType)
        {
            switch (symbol)
            {
                case "+":
                    operatorType = OperatorType.Add;
                    return true;
                case "-":
                    operatorType = OperatorType.Subtract;
                    return true;
                case "*":
                    operatorType = OperatorType.Multiply;
                    return true;
                case "/":
                    operatorType = OperatorType.Divide;
                    return true;
                case "^":
                    operatorType = OperatorType.Power;
                    return true;
                default:
                    // The type set on failure only satisfies the out parameter; both callers
                    // ignore it when the result is false.
                    operatorType = OperatorType.Add;
                    return false;
            }
        }
    }
}
