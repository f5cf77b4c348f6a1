namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens
{
    /// <summary>
    /// A value token; also the result of a calculation. Errors are carried as operands.
    /// </summary>
    public interface IOperand : IToken
    {
        /// <summary>
        /// True when the operand carries an error instead of a value.
        /// </summary>
        bool HasError { get; }

        /// <summary>
        /// The error message, or null.
        /// </summary>
        string Error { get; }

        /// <summary>
        /// The kind of value the operand holds.
        /// </summary>
        OperandType OperandType { get; }
    }
}
