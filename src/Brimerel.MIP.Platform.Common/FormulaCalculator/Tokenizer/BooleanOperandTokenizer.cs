using System;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises <c>true</c> and <c>false</c> (any case) as boolean operands.
    /// </summary>
    public class BooleanOperandTokenizer : Tokenizer<IOperand>
    {
        /// <summary>
        /// True for "true" or "false" not followed by a letter or digit.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            return (IsTrue(symbol) || string.Equals(symbol, "false", StringComparison.OrdinalIgnoreCase))
                   && !char.IsLetterOrDigit(trailingCharacter) && trailingCharacter != '_';
        }

        /// <summary>
        /// Creates a boolean operand with one value.
        /// </summary>
        protected override IOperand Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            return new BooleanOperand(new[] { IsTrue(symbol) }, symbol);
        }

        private static bool IsTrue(string symbol)
        {
            return string.Equals(symbol, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
