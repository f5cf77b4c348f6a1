using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens
{
    /// <summary>
    /// An operand holding an array of truth values, the result of comparisons and logical operators.
    /// </summary>
    public class BooleanOperand : Operand
    {
        private readonly List<bool> values;

        /// <summary>
        /// Creates the operand with a copy of the given values.
        /// </summary>
        public BooleanOperand(IEnumerable<bool> values, string symbol)
            : base(symbol)
        {
            this.values = values == null ? new List<bool>() : new List<bool>(values);
        }

        /// <summary>
        /// The values of the operand.
        /// </summary>
        public IList<bool> Array
        {
            get { return this.values; }
        }

        /// <summary>
        /// The number of values in <see cref="Array"/>.
        /// </summary>
        public int ArraySize
        {
            get { return this.values.Count; }
        }

        /// <summary>
        /// Always <see cref="OperandType.Boolean"/>.
        /// </summary>
        public override OperandType OperandType
        {
            get { return OperandType.Boolean; }
        }
    }
}
