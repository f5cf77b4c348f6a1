using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Base class of the tokenizers, creating tokens of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Tokenizer<T> : ITokenizer
        where T : class, IToken
    {
        /// <summary>
        /// True when the whole symbol is a token of this kind.
        /// </summary>
        public abstract bool IsToken(string symbol, IToken previousToken, char trailingCharacter);

        /// <summary>
        /// Creates the token through <see cref="Create"/>.
        /// </summary>
        public IToken CreateToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            return this.Create(symbol, previousToken, trailingCharacter);
        }

        /// <summary>
        /// Creates the token; null means "not a token after all", an error operand stops the calculation.
        /// </summary>
        protected abstract T Create(string symbol, IToken previousToken, char trailingCharacter);

        /// <summary>
        /// True when an operand must come next: at the start, after an operator, '(' or ','.
        /// </summary>
        protected static bool IsOperandExpected(IToken previousToken)
        {
            if (previousToken == null)
            {
                return true;
            }

            if (previousToken is IOperand)
            {
                return false;
            }

            var special = previousToken as SpecialOperator;
            return special == null || special.OperatorType != OperatorType.CloseParenthesis;
        }
    }
}
