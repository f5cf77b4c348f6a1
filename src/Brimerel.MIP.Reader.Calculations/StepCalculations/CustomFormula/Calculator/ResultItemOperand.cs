/*
 * Defines the operand the formula calculator works on: a result item, the field to read from its
 * rows, and a flag marking numeric literals. Two tokenizers create these operands from formula
 * text. Variable names become filtered items from the CustomFormulaVariableProvider. Numbers
 * become single-row items marked IsPlainNumber.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Variables;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator
{
    public class ResultItemOperand : DoubleOperand
    {

        public ResultItemOperand()
            :this(string.Empty)
        {}

        /// <summary>
        /// The base receives an empty list, but the overridden Array below does not return it.
        /// </summary>
        public ResultItemOperand(string symbol)
            :base(new List<double>(), symbol)
        {}

        /// <summary>
        /// Recomputed on every read: one value per row of ResultItem, taken from ResultField. A
        /// null item gives an empty list. Each read builds a new list, so changes to it do not
        /// reach the rows.
        /// </summary>
        public override IList<double> Array
        {
            get
            {
                if (ResultItem == null)
                {
                    return new List<double>();
                }

                return ResultItem.ResultData.Select(x => x.GetValue(ResultField)).ToList();
            }
        }

        public ResultItem ResultItem { get; set; }

        public ResultField ResultField { get; set; }

        /// <summary>
        /// True for operands built from number literals. The binary operator uses it to choose
        /// which side's item serves as the template.
        /// </summary>
        public bool IsPlainNumber { get; set; }    

    }

    public class ResultItemVariableTokenizer : Platform.Common.FormulaCalculator.Tokenizer.Tokenizer<IOperand>
    {
        
        public ResultItemVariableTokenizer(CustomFormulaVariableProvider variableProvider)
        {
            VariableProvider = variableProvider;
        }

        public CustomFormulaVariableProvider VariableProvider { get; private set; }

        /// <summary>
        /// Any symbol the provider recognizes as a variable is claimed, whatever the previous token
        /// or trailing character.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            return VariableProvider.IsVariable(symbol);
        }

        protected override IOperand Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            if (!VariableProvider.IsVariable(symbol))
            {
                return null;
            }

            // The field and the filtered item both come from the provider, so the operand carries
            // the variable's data already narrowed to its wavelengths.
            return new ResultItemOperand(symbol)
                   {
                       ResultField = VariableProvider.GetField(symbol),
                       ResultItem = VariableProvider.CreateFilteredItem(symbol)
                   };
        }
    }

    public class ResultItemNumberTokenizer : MIP.Platform.Common.FormulaCalculator.Tokenizer.NumberTokenizer<ResultItemOperand>
    {
        protected override ResultItemOperand CreateNumberOperand(double number, string symbol)
        {
            return new ResultItemOperand(symbol) {
                IsPlainNumber = true,
                ResultItem = CreateResultItem (number),
                ResultField = ResultField.NotDefined
            };
        }

        /// <summary>
        /// The number becomes an item with a single row holding it as its value, no sample groups,
        /// a new random result id and default wavelength info.
        /// </summary>
        private ResultItem CreateResultItem(double number)
        {
            var resultItem = new ResultItem { WavelengthInfo = new WavelengthInfo() };
            var resultRow = new ResultRow
                {
                    SampleGroups = new List <SampleGroup> (),
                    Value = new ÜberValue { Value = number },
                    ResultId = System.Guid.NewGuid ()
                };
            resultItem.ResultData.Add (resultRow);

            return resultItem;
        }

    }
}
