using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises the sign operators <c>+</c> and <c>-</c> where an operand is expected.
    /// </summary>
    public class UnaryOperatorTokenizer : Tokenizer<UnaryOperator>
    {
        /// <summary>
        /// True for "+" or "-" at the start, after an operator, '(' or ','.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            return (symbol == "+" || symbol == "-") && IsOperandExpected(previousToken);
        }

        /// <summary>
        /// Creates the operator through <see cref="CreateUnaryOperator"/>.
        /// </summary>
        protected override UnaryOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            var operatorType = symbol == "-" ? OperatorType.Negative : OperatorType.Positive;
            return this.CreateUnaryOperator(operatorType, symbol);
        }

        /// <summary>
        /// Creates the operator; override to use a subclass.
        /// </summary>
        protected virtual UnaryOperator CreateUnaryOperator(OperatorType operatorType, string symbol)
        {
            return new UnaryOperator(operatorType, symbol);
        }
    }
}
