using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl.Calculator
{
    /// <summary>
    /// Tokenizer for Formula Variables
    /// </summary>
    public class QCFormulaVariableTokenizer : Tokenizer<IOperand>
    {
        /// <summary>
        /// IsToken and Create both consult this provider, so which symbols are recognised depends
        /// on the variables it holds from the latest CreateVariables call.
        /// </summary>
        private QualityControlFormulaVariableProvider _variableProvider;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="variableProvider">The variable provider</param>
        public QCFormulaVariableTokenizer(QualityControlFormulaVariableProvider variableProvider)
        {
            _variableProvider = variableProvider;
        }

        /// <summary>
        /// Gets the VariableProvider
        /// </summary>
        public QualityControlFormulaVariableProvider VariableProvider
        {
            get { return _variableProvider; }
        }

        /// <summary>
        /// Creates Variables
        /// </summary>
        /// <param name="sourceRows">The source rows</param>
        public void CreateVariables(IEnumerable<ResultRow> sourceRows, int? excitationWavelength, int? emissionWavelength)
        {
            // Run this before tokenizing a formula, so the provider holds the variables for these
            // rows and wavelengths.
            _variableProvider.CreateVariables(sourceRows, excitationWavelength, emissionWavelength);
        }

        /// <summary>
        /// Determines whether the symbol represents a token the tokenizer is capable of creating.
        /// </summary>
        /// <param name="symbol">The symbol to analyze</param>
        /// <param name="previousToken">The previous token in the stream</param>
        /// <param name="trailingCharacter">Immediately following, unprocessed, character</param>
        /// <returns></returns>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            // Only the symbol decides; the previous token and the trailing character play no part
            // in recognising a variable.
            return _variableProvider.IsVariable(symbol);
        }

        /// <summary>
        /// Creates an instance of the specific token, given the calling parameters.
        /// </summary>
        /// <param name="symbol">The string symbol for which we need to create an instance</param>
        /// <param name="previousToken">The previous token allows an IOperand to respond to, what could be, an operator ambiguity.</param>
        /// <param name="trailingCharacter">Immediately following, unprocessed, character</param>
        /// <returns>The token to be used</returns>
        protected override IOperand Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            if (!_variableProvider.IsVariable(symbol))
            {
                // A symbol that is not a variable yields no operand instead of an exception.
                return null;
            }

            //Algorithm should be capable of processing multiple rows of data for this formula.
            return new DoubleOperand(_variableProvider.GetValues(symbol), symbol);
        }
    }
}
