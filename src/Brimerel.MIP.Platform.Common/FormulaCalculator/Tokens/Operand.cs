namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens
{
    /// <summary>
    /// Base class of the operands.
    /// </summary>
    public abstract class Operand : IOperand
    {
        /// <summary>
        /// Creates an operand with the given symbol.
        /// </summary>
        protected Operand(string symbol)
        {
            this.Symbol = symbol ?? string.Empty;
        }

        /// <summary>
        /// The text the operand was created from.
        /// </summary>
        public string Symbol { get; }

        /// <summary>
        /// The error message, or null when the operand holds a value.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// True when <see cref="Error"/> is set.
        /// </summary>
        public bool HasError
        {
            get { return !string.IsNullOrEmpty(this.Error); }
        }

        /// <summary>
        /// The kind of value the operand holds.
        /// </summary>
        public abstract OperandType OperandType { get; }

        /// <summary>
        /// Creates an operand that carries only an error.
        /// </summary>
        public static Operand ErrorOperand(string error)
        {
            return new ErrorResult(string.IsNullOrEmpty(error) ? "Unknown error" : error);
        }

        private sealed class ErrorResult : Operand
        {
            public ErrorResult(string error)
                : base(string.Empty)
            {
                this.Error = error;
            }

            public override OperandType OperandType
            {
                get { return OperandType.Error; }
            }
        }
    }
}
