using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens
{
    /// <summary>
    /// An operand holding an array of numbers (one value for a plain number).
    /// </summary>
    public class DoubleOperand : Operand
    {
        private readonly List<double> values;

        /// <summary>
        /// Creates the operand with a copy of the given values.
        /// </summary>
        public DoubleOperand(IEnumerable<double> values, string symbol)
            : base(symbol)
        {
            this.values = values == null ? new List<double>() : new List<double>(values);
        }

        /// <summary>
        /// The values of the operand.
        /// </summary>
        public virtual IList<double> Array
        {
            get { return this.values; }
        }

        /// <summary>
        /// The number of values in <see cref="Array"/>.
        /// </summary>
        public int ArraySize
        {
            get
            {
                var array = this.Array;
                return array == null ? 0 : array.Count;
            }
        }

        /// <summary>
        /// Always <see cref="OperandType.Number"/>.
        /// </summary>
        public override OperandType OperandType
        {
            get { return OperandType.Number; }
        }
    }
}
