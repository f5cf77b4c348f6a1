using System.Globalization;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises unsigned numbers in invariant culture, e.g. <c>2</c>, <c>1.5</c>, <c>.5</c>, <c>1e-3</c>.
    /// </summary>
    public class NumberTokenizer<T> : Tokenizer<T>
        where T : class, IOperand
    {
        private const NumberStyles Styles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

        /// <summary>
        /// True when the symbol is an unsigned number.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            double number;
            return TryParse(symbol, out number);
        }

        /// <summary>
        /// Parses the number and creates the operand through <see cref="CreateNumberOperand"/>.
        /// </summary>
        protected override T Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            double number;
            return TryParse(symbol, out number) ? this.CreateNumberOperand(number, symbol) : null;
        }

        /// <summary>
        /// Creates the operand of a number; by default a <see cref="DoubleOperand"/> with one value.
        /// </summary>
        protected virtual T CreateNumberOperand(double number, string symbol)
        {
            return new DoubleOperand(new[] { number }, symbol) as T;
        }

        private static bool TryParse(string symbol, out double number)
        {
            number = 0;
            if (string.IsNullOrEmpty(symbol) || !(char.IsDigit(symbol[0]) || symbol[0] == '.'))
            {
                return false;
            }

            return double.TryParse(symbol, Styles, CultureInfo.InvariantCulture, out number);
        }
    }
}
