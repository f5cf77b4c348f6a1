/*
 * Recognises the names in a fixed, case-insensitive table as function tokens, but only when '('
 * follows the name with no space in between. The calculator later requires that '(' as the next
 * token and counts the arguments up to the matching ')', so the token carries only its operator
 * type and symbol. CreateFunctionOperator lets a subclass return its own operator object.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer
{
    /// <summary>
    /// Recognises function names (any case) directly followed by '('.
    /// </summary>
    public class FunctionTokenizer : Tokenizer<FunctionOperator>
    {
        /// <summary>
        /// AVG and MEAN both map to Average; lookups ignore case, so "sum(" and "SUM(" match alike.
        /// </summary>
        private static readonly Dictionary<string, OperatorType> Functions =
            new Dictionary<string, OperatorType>(StringComparer.OrdinalIgnoreCase)
            {
                { "AVG", OperatorType.Average },
                { "MEAN", OperatorType.Average },
                { "SUM", OperatorType.Sum },
                { "SD", OperatorType.StandardDeviation },
                { "CV", OperatorType.CoefficientOfVariation },
                { "MIN", OperatorType.Min },
                { "MAX", OperatorType.Max },
                { "ABS", OperatorType.Abs },
                { "SQRT", OperatorType.Sqrt },
                { "LOG", OperatorType.Log },
                { "LN", OperatorType.Ln },
                { "EXP", OperatorType.Exp }
            };

        /// <summary>
        /// True for a known function name followed by '('.
        /// </summary>
        public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
        {
            // The trailing character is the one right after the name, so "SUM (1)" is not a
            // function call. The previous token is not checked, so "2SUM(1)" is accepted here and
            // rejected later as a missing operator.
            return trailingCharacter == '(' && Functions.ContainsKey(symbol);
        }

        /// <summary>
        /// Creates the function through <see cref="CreateFunctionOperator"/>.
        /// </summary>
        protected override FunctionOperator Create(string symbol, IToken previousToken, char trailingCharacter)
        {
            OperatorType operatorType;
            // Returns null for a name not in the table, letting other tokenizers try the same
            // text.
            return Functions.TryGetValue(symbol, out operatorType) ? this.CreateFunctionOperator(operatorType, symbol) : null;
        }

        /// <summary>
        /// Creates the function; override to use a subclass.
        /// </summary>
        protected virtual FunctionOperator CreateFunctionOperator(OperatorType operatorType, string symbol)
        {
            return new FunctionOperator(operatorType, symbol);
        }
    }
}
