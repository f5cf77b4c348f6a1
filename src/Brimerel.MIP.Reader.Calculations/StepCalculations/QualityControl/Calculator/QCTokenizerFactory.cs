using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl.Calculator
{
    /// <summary>
    /// Tokenizer Factory.
    /// </summary>
    public class QCTokenizerFactory : ITokenizerFactory
    {
        /// <summary>
        /// Creates the application default instance of the TokenizerFactory.
        /// </summary>
        public QCTokenizerFactory()
        {
            // One provider is created per factory; the evaluator refills it before each evaluation
            // through this tokenizer.
            FormulaVariableTokenizer = new QCFormulaVariableTokenizer(new QualityControlFormulaVariableProvider());
        }

        /// <summary>
        /// FormulaVariableTokenizer
        /// </summary>
        public QCFormulaVariableTokenizer FormulaVariableTokenizer
        {
            // Exposes the same instance that CreateTokenizers puts in the list, so callers can
            // reach its variables.
            get; private set;
        }

        /// <summary>
        /// Creates the default tokenizers.
        /// </summary>
        /// <returns></returns>
        public IList<ITokenizer> CreateTokenizers()
        {
            // IT IS VERY IMPORTANT THE ORDER OF TOKINZERS IN THIS LIST IS RESOLVED
            // ACCORDING TO THE BINDING ORDER OF OPERATORS, SO DONT CHNAGE THE LIST OF
            // TOKENIZERS OR YOU MAY END UP WITH WRONG FORMULA RESULTS.
            var tokenizers = new List<ITokenizer>()
            {
                new NumberTokenizer<DoubleOperand>(),
                new UnaryOperatorTokenizer(),
                new BinaryOperatorTokenizer(),
                new SpecialOperatorTokenizer(),
                new ComparisonOperatorTokenizer(),
                new LogicalBinaryOperatorTokenizer(),
                new LogicalUnaryOperatorTokenizer(),
                new BooleanOperandTokenizer(),
                new FunctionTokenizer(),
                FormulaVariableTokenizer
            };
            // A new list is built on every call, but all lists share the single
            // FormulaVariableTokenizer instance.
            return tokenizers;
        }
    }
}
