using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises one kind of token. The calculator offers it candidate substrings, longest first.
    /// </summary>
    public interface ITokenizer
    {
        /// <summary>
        /// True when the whole symbol is a token of this kind.
        /// </summary>
        /// <param name="symbol">The candidate substring</param>
        /// <param name="previousToken">The token before it, or null at the start</param>
        /// <param name="trailingCharacter">The character right after the candidate, or '\0' at the end</param>
        bool IsToken(string symbol, IToken previousToken, char trailingCharacter);

        /// <summary>
        /// Creates the token; null means "not a token after all", an error operand stops the calculation.
        /// </summary>
        IToken CreateToken(string symbol, IToken previousToken, char trailingCharacter);
    }
}
