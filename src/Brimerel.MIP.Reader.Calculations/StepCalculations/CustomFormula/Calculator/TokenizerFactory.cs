/*
 * Supplies the formula calculator with the tokenizers for result-item formulas. The variable
 * provider given to the constructor is shared with the variable tokenizer.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;
using Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator.Tokenizers;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator
{
    public class TokenizerFactory : ITokenizerFactory
    {

        private readonly CustomFormulaVariableProvider _variableProvider;
 
        public TokenizerFactory(CustomFormulaVariableProvider variableProvider)
        {
            _variableProvider = variableProvider;
        }

        public IList<ITokenizer> CreateTokenizers()
        {
            // Each call returns new tokenizer instances. Only the variable tokenizer holds state,
            // namely the provider passed to the constructor.
            return new List<ITokenizer>
            {
                new SpecialOperatorTokenizer(), // (), ,
                new ResultItemUnaryOperatorTokenizer(), // -a
                new ResultItemNumberTokenizer(), 
                new ResultItemFunctionTokenizer(), // Mean, Mode, etc.
                new ResultItemVariableTokenizer(_variableProvider),
                new ResultItemBinaryOperatorTokenizer() // a + b
            };
        }


    }
}
