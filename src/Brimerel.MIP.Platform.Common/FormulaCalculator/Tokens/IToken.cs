namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens
{
    /// <summary>
    /// A token of a formula: an operand, an operator or a special symbol.
    /// </summary>
    public interface IToken
    {
        /// <summary>
        /// The text the token was created from.
        /// </summary>
        string Symbol { get; }
    }
}
