using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Classification
{
	/// <summary>
	/// This class resolves the cutoff limit values for the given sample population 
	/// </summary>
	/// <remarks>
	/// Limit values can depend on properties of those sample, like replicated sample means and classification numbers
	/// of each sample. The limit resolver works like this:
	///
	/// 1) Update self with soure rows recieved from Classification component. This updates formula variable
	///    provider's internal lookup tables, so limits can reference sample names and compounds.
	/// 2) Evaluate formulas in cutoff limits in order to resolve numerical limit values for each order number
	/// 3) Sort limits (interval limit values, order number pairs) in ascending order by limit value value and evaluate
	///    the border test. For example if the sorted limits would be (0.2, 3), (0.5, 2) and (0.8, 5) then limit order
	///    numbers 2 and 5 could never be reached by sample's classification value. This violation of the border test
	///    results into an error
	/// </remarks>
	public class ClassificationLimitResolver
	{
		/// <summary>
		/// Formula calculator class that supports formula variables
		/// </summary>
		private FormulaCalculator _calculator;
		
		/// <summary>
		/// Limit tokenizer for limit formula 
		/// </summary>
		/// <remarks>Known as "source rows variable operator"</remarks>
		private Calculator.LimitTokenizerFactory _tokenizerFactory = new Calculator.LimitTokenizerFactory();

		/// <summary>
		/// Evaluated limits (order number, limit value) pairs ordered by order number
		/// </summary>
		private SortedDictionary<int, double> _evaluatedLimits = new SortedDictionary<int, double>();

		public ClassificationLimitResolver()
		{
			_calculator = new FormulaCalculator(_tokenizerFactory);
		}

		/// <summary>
		/// Evaluates limit values by given source data and sample groups
		/// </summary>
		/// <param name="limits"></param>
		/// <param name="sourceRows"></param>
		/// <param name="sampleGroups"></param>
		/// <param name="errors"></param>
		/// <returns></returns>
		public bool Evaluate(List<CutoffLimit> limits, List<ResultRow> sourceRows, List<SampleGroup> sampleGroups, List<ClassificationLimitError> errors)
		{
			// Results from a previous call must not survive, because ValidateLimits compares this
			// count with the limits list.
			_evaluatedLimits.Clear();

			// Update formula variable provider with source rows (so variables can be resolved)
			string error;
			// The provider must hold the current rows before any formula is calculated, since
			// variable tokens read it when they are created. On failure the dictionary stays
			// empty, so ResolveLimit later reports no limits.
			if (!(_tokenizerFactory.FormulaVariableTokenizer.Update(sourceRows, sampleGroups, out error)))
			{
				errors.Add(new ClassificationLimitError { Message = error });
				return false;
			}

			// Order matters here. The default limit must be stored first because
			// EvaluateUserDefinedLimits takes the smallest key with First(). Short-circuiting
			// keeps First() from running on an empty dictionary when there are no limits.
			return EvaluateDefaultLimit(limits, errors) &&
				   EvaluateUserDefinedLimits(limits, errors) &&
				   ValidateLimits(limits, errors);
		}

		/// <summary>
		/// Set parent item for formula variable provider
		/// </summary>
		/// <param name="parent"></param>
		public void SetParentItem(ResultItem parent)
		{
			_tokenizerFactory.FormulaVariableTokenizer.FormulaVariableProvider.ParentItem = parent;
		}

		/// <summary>
		/// Resolve cutoff limit by given value
		/// </summary>
		/// <remarks>
		/// Looks up matching interval limit and gets corresponding cutoff limit by means of its order number
		/// </remarks>
		/// <param name="value"></param>
		/// <param name="limits"></param>
		/// <returns></returns>
		public CutoffLimit ResolveLimit(double value, List<CutoffLimit> limits, out string error)
		{
			var orderNumber = ResolveOrderNumber(value, out error);
			if (error != null)
				return null;

			// The order number always comes from the evaluated limits, so a miss means this list
			// differs from the one given to Evaluate.
			var limit = limits.FirstOrDefault(x => x.OrderNum == orderNumber);
			if (limit == null)
				throw new InvalidProgramException($"Cutoff limit limit (order number: {orderNumber}) not found");
			return limit;
		}

		/// <summary>
		/// Returns limit evaluated limit value for given limit object
		/// </summary>
		/// <remarks>The same object is returned every time for a given order number. No hashing using the whole
		/// object is needed!</remarks>
		/// <param name="limit"></param>
		/// <returns></returns>
		public double GetLimitValue(CutoffLimit limit)
		{
			double value;
			// NaN marks an order number that was not evaluated, for example after Evaluate stopped
			// at an error.
			if (!_evaluatedLimits.TryGetValue(limit.OrderNum, out value))
				return double.NaN;
			return value;
		}


		/// <summary>
		/// Resolve order number of cutoff limit object by given limit value and evaluated limit values
		/// </summary>
		private int ResolveOrderNumber(double value, out string error)
		{
			// The error does not exist if list is not empty. This would have been catched during evaluation 

			error = null;
			if (_evaluatedLimits.Count == 0)
			{
				error = Resources.Calculations.ClassificationNoLimits;
				return -1;
			}

			// Keys ascend by order number, and after a passed border test the values ascend too,
			// so each order number owns the interval from its value up to, but excluding, the next
			// value. With 1:-inf, 2:0.5 and 3:0.8, the value 0.6 gives 2 and 0.8 gives 3.
			var keys = _evaluatedLimits.Keys.ToList();
			for (int i = 0; i < keys.Count; i++)
			{
				var orderNumber = keys[i];
				var nextOrderNumber = (i + 1) < keys.Count ? keys[i + 1] : int.MaxValue;

				var limitMin = _evaluatedLimits[orderNumber];
				// The last interval ends at double.MaxValue. Values at or above it, and NaN, match
				// no interval and fall through to the last key.
				var limitMax = _evaluatedLimits.ContainsKey(nextOrderNumber) ? _evaluatedLimits[nextOrderNumber] : double.MaxValue;

				if (value >= limitMin && value < limitMax)
					return orderNumber;
			}

			// Should not happen, border test passed and input probably out of scope => return maximum sorted limit
			return keys.Last();
		}

		/// <summary>
		/// Evaluates the default limit.
		/// </summary>
		/// <remarks>
		/// Minimum cutoff limit is considered as the default limit. Its evaluated limit value
		/// is negative infinity.
		/// </remarks>
		/// <param name="limits">Cutoff limits</param>
		/// <param name="errors">Error container</param>
		/// <returns>Returns true, if cutoff limits contain at least one limit, otherwise false.</returns>
		private bool EvaluateDefaultLimit(List<CutoffLimit> limits, List<ClassificationLimitError> errors)
		{
			if (limits.Count == 0)
			{
				errors.Add(new ClassificationLimitError { Message = Resources.Calculations.ClassificationNoLimits });
				return false;
			}

			// The smallest order number is the default class. Storing -inf lets every non-NaN
			// value reach it, and its formula is never evaluated.
			int defaultOrderNumber = limits.Min(x => x.OrderNum);
			_evaluatedLimits[defaultOrderNumber] = double.NegativeInfinity;
			return true;
		}

		/// <summary>
		/// Evaluates the user defined limits.
		/// </summary>
		/// <param name="limits">Cutoff limits</param>
		/// <param name="errors">Error container</param>
		/// <returns>Returns true, if all user defined limits were successfully parsed to double. Otherwise false.</returns>
		private bool EvaluateUserDefinedLimits(List<CutoffLimit> limits, List<ClassificationLimitError> errors)
		{
			// SortedDictionary enumerates by key, so First() is the default order number stored
			// just before.
			int defaultOrderNumber = _evaluatedLimits.First().Key;
			
			for (int pos = 0; pos < limits.Count(); pos++)
			{
				var limit = limits[pos];
				if (limit.OrderNum > defaultOrderNumber)		// default limit is not user-defined
				{
					ClassificationLimitError error;
					EvaluateLimit(limit, pos, out error);
					if (error != null)
						errors.Add(error);
				} 
			}

			// Every limit is tried so that all formula errors are reported together. Success is
			// judged on the whole errors list, so the list is expected to be empty on entry.
			return errors.Count == 0;
		}

		/// <summary>
		/// Evaluates single limit
		/// </summary>
		/// <param name="limit"></param>
		/// <param name="limitIndex"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		private bool EvaluateLimit(CutoffLimit limit, int limitIndex, out ClassificationLimitError error)
		{
			error = null;
			string formula = limit.Formula ?? string.Empty;

			// Empty string => Error
			if (string.IsNullOrEmpty(formula))
			{
				error = new ClassificationLimitError
				{
					CollectionIndex = limitIndex,
					Message = Resources.Calculations.ClassificationEmptyLimit
				};
				return false;
			}

			// Not empty, = formula => evaluate it
			var result = _calculator.Calculate(formula);
			if (!ValidateResult(limit, limitIndex, result, out error))
				return false;		// ... and error if any

			// Store evaluated limit formula value
			var limitValue = (result as DoubleOperand).Array[0];
			// Values are keyed by order number, so a duplicate overwrites the earlier value and
			// ValidateLimits then finds the count mismatch.
			_evaluatedLimits[limit.OrderNum] = limitValue;

			// Error if NaN
			return !double.IsNaN(limitValue);
		}

		/// <summary>
		/// Validate limit formula evaluation result
		/// 
		/// Returns true if formula evaluates to a valid number
		/// </summary>
		/// <param name="limit">Cutoff limit</param>
		/// <param name="limitIndex">Cutoff limit collection index</param>
		/// <param name="result">Evaluation result</param>
		/// <param name="error">Output error</param>
		/// <returns>Validation result</returns>
		private bool ValidateResult(CutoffLimit limit, int limitIndex, IOperand result, out ClassificationLimitError error)
		{
			error = null;
			// A variable missing from the provider arrives here as an error operand from the
			// tokenizer.
			if (result.HasError)
			{
				// error while parsing the limit formula, may occur due to missing sample, sample group or compound name, and also due to unbalanced parenthesis
				error = new ClassificationLimitError
				{
					CollectionIndex = limitIndex, 
					Message = result.Error
				};
				return false;
			}
			if (result.OperandType != OperandType.Number)
				throw new Exception("Classification formula only supports number operands");

			var operand = result as DoubleOperand;
			if (operand.Array.Count == 0)
			{
				// Formula evaluation resulted into an empty value
				error = new ClassificationLimitError
				{
					CollectionIndex = limitIndex, 
					Message = string.Format(Resources.Calculations.ClassificationInvalidFormula, limit.Formula)
				};
				return false;
			}

			// NaN formula value
			if (double.IsNaN(operand.Array[0]))
			{
				error = new ClassificationLimitError
				{
					CollectionIndex = limitIndex,
					Message = string.Format(Resources.Calculations.ClassificationNotANumber, limit.Formula)
				};
				return false;
			}

			// A variable yields one value per source row, so a formula over several rows ends up
			// here. The NaN check above reads only the first element.
			if (operand.Array.Count > 1)
				throw new InvalidProgramException("Invalid calculator array size for classification limit formula evaluation");

			return true;
		}

		/// <summary>
		/// Border test:
		/// 
		/// Checks whether the evaluated limit values ascend together with their order numbers. Otherwise a class
		/// would be inaccessible => Error
		/// </summary>
		/// <param name="limits">List of user defined limits</param>
		/// <param name="errors">Error list</param>
		/// <returns></returns>
		private bool ValidateLimits(List<CutoffLimit> limits, List<ClassificationLimitError> errors)
		{
			// Duplicate order numbers collapse into one dictionary key, which makes the counts
			// differ.
			if (limits.Count != _evaluatedLimits.Count)
				throw new InvalidProgramException("Mismatching limit counts: More than one cutoff limits have the same order number?");

			// OrderBy is stable and the keys arrive in ascending order, so equal limit values keep
			// ascending order numbers and pass. For 3:0.2, 2:0.5 and 5:0.8 the sequence 3, 2, 5
			// fails at 3 >= 2.
			var orderNumbers = _evaluatedLimits.OrderBy(x => x.Value).Select(x => x.Key).ToList();

			// Border test
			for (int i = 0; i < orderNumbers.Count - 1; i++)
			{
				var orderNumber1 = orderNumbers[i];
				var orderNumber2 = orderNumbers[i + 1];

				if (orderNumber1 >= orderNumber2)
				{
					errors.Add(new ClassificationLimitError { Message = Resources.Calculations.ClassificationConflictingLimits});
					break;
				}
			}

			return errors.Count == 0;
		}
	}
}
