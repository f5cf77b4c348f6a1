using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises the logical not <c>!</c> where an operand is expected.
    /// </summary>
    public class LogicalUnaryOperatorTokenizer : Tokenizer<UnaryOperator>
    {
        /// <summary>
        /// True for "!" at the start, after an operator, '(' or ','.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            return symbol == "!" && IsOperandExpected(previousToken);
        }

        /// <summary>
        /// Creates the not operator.
        /// </summary>
        protected override UnaryOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            return new UnaryOperator(OperatorType.Not, symbol);
        }
    }
}
