/*
 * Maps the six comparison symbols to binary operator types and accepts them only after an operand
 * or ')'. Because the calculator tries longer text first, ">=" and "<=" are taken whole before ">"
 * or "<" can match. "!=" after an operand is a comparison here, while a lone "!" where an operand
 * is expected is left to the logical-not tokenizer.
 */
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises the comparisons <c>&gt; &gt;= &lt; &lt;= == !=</c> after an operand or ')'.
    /// </summary>
    public class ComparisonOperatorTokenizer : Tokenizer<BinaryOperator>
    {
        /// <summary>
        /// True for a comparison after an operand or ')'.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            OperatorType operatorType;
            // A single '=' is not in the table, so this tokenizer does not recognise it.
            return TryGetOperatorType(symbol, out operatorType) && !IsOperandExpected(previousToken);
        }

        /// <summary>
        /// Creates the comparison operator.
        /// </summary>
        protected override BinaryOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            OperatorType operatorType;
            // Returns null for an unknown symbol, which the tokenizing loop reads as no match.
            return TryGetOperatorType(symbol, out operatorType) ? new BinaryOperator(operatorType, symbol) : null;
        }

        private static bool TryGetOperatorType(string symbol, out OperatorType operatorType)
        {
            switch (symbol)
            {
                case ">":
                    operatorType = OperatorType.Greater;
                    return true;
                case ">=":
                    operatorType = OperatorType.GreaterOrEqual;
                    return true;
                case "<":
                    operatorType = OperatorType.Less;
                    return true;
                case "<=":
                    operatorType = OperatorType.LessOrEqual;
                    return true;
                case "==":
                    operatorType = OperatorType.Equal;
                    return true;
                case "!=":
                    operatorType = OperatorType.NotEqual;
                    return true;
                default:
                    // The type set on failure only satisfies the out parameter; callers ignore it
                    // when the result is false.
                    operatorType = OperatorType.Equal;
                    return false;
            }
        }
    }
}
