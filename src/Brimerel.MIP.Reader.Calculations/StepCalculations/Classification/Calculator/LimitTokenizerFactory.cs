using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Classification.Calculator
{
	/// <summary>
	/// A tokenizer factory that is used to tokenize operator and number for limit evaluation. Variables are also tokenized
	/// like this - the variable name is found from collection contained in this factory and when the factory is updated
	/// with a new source rows collection then variables have the correct values
	/// </summary>
	public class LimitTokenizerFactory : ITokenizerFactory
	{
		public LimitTokenizerFactory()
		{
			// One provider and tokenizer pair is created here, so every list from CreateTokenizers
			// shares them and sees each Update made through FormulaVariableTokenizer.
			var provider = new General.FormulaCalculator.FormulaVariableProvider();
			FormulaVariableTokenizer = new FormulaVariableTokenizer(provider);
		}

		public FormulaVariableTokenizer FormulaVariableTokenizer { get; private set; }

		public IList<Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer.ITokenizer> CreateTokenizers()
		{
			// The number and operator tokenizers are new on each call, but the variable tokenizer
			// is the same instance every time.
			return new List<Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer.ITokenizer>
			{
				new NumberTokenizer<DoubleOperand>(),
				new UnaryOperatorTokenizer(),
				new BinaryOperatorTokenizer(),
				new SpecialOperatorTokenizer(),
				FormulaVariableTokenizer
			};
		}
	}

	/// <summary>
	/// Tokenizer for formula variables
	/// </summary>
	/// <remarks>
	/// This tokenizer cannot be used outside the classification limit resolver operator
	/// </remarks>
	public class FormulaVariableTokenizer : Tokenizer<IOperand>
	{
		/// <summary>
		/// Formula variable provider that this tokenizer uses
		/// </summary>
		/// <remarks>
		/// The formula provider's internal state is updated by classification limit resolver, which
		/// owns this object
		/// </remarks>
		private General.FormulaCalculator.FormulaVariableProvider _variableProvider;

		public FormulaVariableTokenizer(General.FormulaCalculator.FormulaVariableProvider variableProvider)
		{
			_variableProvider = variableProvider;
		}

		/// <summary>
		/// Provide access to variable provider so LimitResolver can set its current and parent items correctly
		/// </summary>
		public General.FormulaCalculator.FormulaVariableProvider FormulaVariableProvider => _variableProvider;

		/// <summary>
		/// Update internal state of formula variable provider.
		/// 
		/// Source rows shall contain values for all variables in formulas
		/// </summary>
		/// <param name="sourceRows"></param>
		/// <param name="sampleGroups"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool Update(List<ResultRow> sourceRows, List<SampleGroup> sampleGroups, out string error)
		{
			// This must run before any formula is calculated, because Create looks variables up in
			// the provider while tokenizing. It returns false with error set when the provider
			// rejects the rows.
			return _variableProvider.Update(sourceRows, sampleGroups, out error);
		}

		public override bool IsToken(string symbol, IToken previousToken, char trailingCharacter)
		{
			var idxEnd = symbol.IndexOf(']');
			var idxLast = symbol.Count() - 1;

			// Only bracketed names whose first ']' is the last character are accepted. "[a]"
			// passes (length 3, ']' at index 2), "[]" is too short, and "[a]b" and "[a]]" fail.
			// The length test runs first, so First() is never called on an empty symbol.
			return symbol.Length > 2 && symbol.First() == '[' && idxEnd == idxLast;
		}

		/// <summary>
		/// Create a variable token
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="previousToken"></param>
		/// <param name="trailingCharacter"></param>
		/// <returns></returns>
		protected override IOperand Create(string symbol, IToken previousToken, char trailingCharacter)
		{
			// If the variable is not found from source rows (in updated variable provider) => Error
			if (!_variableProvider.IsVariable(symbol))
				return Operand.ErrorOperand(string.Format(Resources.Calculations.ClassificationSampleVariableMissing, symbol));

			// Otherwise we'll get source data rows...
			var rows = _variableProvider.GetData(symbol);

			// .. and create an operand that contains the matching sample's properties (as double array)
			return new DoubleOperand(rows.Select(x => (x.Value != null) ? x.Value.Value : double.NaN).ToList(), symbol);
		}
	}
}
