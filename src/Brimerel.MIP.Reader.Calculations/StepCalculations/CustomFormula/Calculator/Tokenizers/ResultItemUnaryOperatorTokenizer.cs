/*
 * Makes the base unary operator tokenizer produce ResultItemUnaryOperator tokens, so unary signs
 * such as -a are evaluated row by row on result items.
 */
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator.Tokenizers
{
    public class ResultItemUnaryOperatorTokenizer : UnaryOperatorTokenizer
    {
        protected override UnaryOperator CreateUnaryOperator(OperatorType operatorType, string symbol)
        {
            return new Tokens.ResultItemUnaryOperator(operatorType, symbol);
        }
    }
}
