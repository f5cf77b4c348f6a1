using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises <c>&amp;&amp;</c> and <c>||</c> after an operand or ')'.
    /// </summary>
    public class LogicalBinaryOperatorTokenizer : Tokenizer<BinaryOperator>
    {
        /// <summary>
        /// True for "&amp;&amp;" or "||" after an operand or ')'.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            return (symbol == "&&" || symbol == "||") && !IsOperandExpected(previousToken);
        }

        /// <summary>
        /// Creates the logical operator.
        /// </summary>
        protected override BinaryOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            return new BinaryOperator(symbol == "&&" ? OperatorType.And : OperatorType.Or, symbol);
        }
    }
}
