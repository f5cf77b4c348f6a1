namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// A parenthesis or the comma between function arguments; not evaluated itself.
    /// </summary>
    public class SpecialOperator : IToken
    {
        /// <summary>
        /// Creates the token.
        /// </summary>
        public SpecialOperator(OperatorType operatorType, string symbol)
        {
            this.OperatorType = operatorType;
            this.Symbol = symbol;
        }

        /// <summary>
        /// <see cref="OperatorType.OpenParenthesis"/>, <see cref="OperatorType.CloseParenthesis"/>
        /// or <see cref="OperatorType.ArgumentSeparator"/>.
        /// </summary>
        public OperatorType OperatorType { get; }

        /// <summary>
        /// The text the token was created from.
        /// </summary>
        public string Symbol { get; }
    }
}
