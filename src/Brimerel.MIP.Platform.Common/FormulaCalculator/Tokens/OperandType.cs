namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens
{
    /// <summary>
    /// The kind of value an operand holds.
    /// </summary>
    public enum OperandType
    {
        /// <summary>
        /// An array of numbers (<see cref="DoubleOperand"/>).
        /// </summary>
        Number,

        /// <summary>
        /// An array of truth values (<see cref="BooleanOperand"/>).
        /// </summary>
        Boolean,

        /// <summary>
        /// No value, only an error (<see cref="Operand.ErrorOperand"/>).
        /// </summary>
        Error
    }
}
