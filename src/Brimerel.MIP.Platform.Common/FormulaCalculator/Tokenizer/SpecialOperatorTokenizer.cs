/*
 * Produces the open and close parenthesis and the argument separator in any context. Where they
 * may stand and whether the parentheses balance are checked by the calculator's postfix pass.
 */
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises the parentheses and the comma between function arguments.
    /// </summary>
    public class SpecialOperatorTokenizer : Tokenizer<SpecialOperator>
    {
        /// <summary>
        /// True for "(", ")" or ",".
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            // The previous token and the next character are ignored, so these single characters
            // always match.
            return symbol == "(" || symbol == ")" || symbol == ",";
        }

        /// <summary>
        /// Creates the special token.
        /// </summary>
        protected override SpecialOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            switch (symbol)
            {
                case "(":
                    return new SpecialOperator(OperatorType.OpenParenthesis, symbol);
                case ")":
                    return new SpecialOperator(OperatorType.CloseParenthesis, symbol);
                case ",":
                    return new SpecialOperator(OperatorType.ArgumentSeparator, symbol);
                default:
                    // Other symbols give null, which the tokenizing loop treats as no match.
                    return null;
            }
        }
    }
}
