/*
 * Checks quality-control rules against measured result rows and appends one pass/fail row per
 * checked item to a caller-owned output list. Most bad input is recorded as a QCItemError instead
 * of being thrown. Evaluate numbers each complete rule and routes it by subject: replicate
 * collections are compared row by row, order rules compare a chain of formulas, R² rules compare
 * group fits against a limit, and the remaining subjects evaluate one formula-based value, a
 * difference or a statistic. Wildcard rules repeat that last kind once per resolved variable. All
 * formulas go through one FormulaCalculator built on the same tokenizer factory whose variables
 * Evaluate sets up from the input. Evaluated expressions are cached in the caller's
 * calculatedExpressions dictionary, where the first stored value for a key is kept. Every error
 * carries its rule index, which later steps use to suppress results for that rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl.Calculator;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl
{
    using Calculations = Brimerel.MIP.Reader.Calculations.Resources.Calculations;

    public class QCItemEvaluator
    {
        /// <summary>
        /// Created in the constructor on top of _tokenizerFactory, so formulas it calculates
        /// resolve variables through the same factory that Evaluate prepares.
        /// </summary>
        private FormulaCalculator _calculator;

        /// <summary>
        /// Shared by the calculator and by the variable lookups in GetActualVariables and
        /// EvaluateFactor, so both read the variables created for the current input.
        /// </summary>
        private QCTokenizerFactory _tokenizerFactory = new QCTokenizerFactory();

        public QCItemEvaluator()
        {
            _calculator = new FormulaCalculator(_tokenizerFactory);
        }

        /// <summary>
        /// Used only as text inside formula error messages; this class never assigns it.
        /// </summary>
        public string StepName { get; set; }

        /// <summary>
        /// Always returns true. Results and problems are only appended to output,
        /// calculatedExpressions and errors, which are never cleared here. r2Values is read only by
        /// R2 rules.
        /// </summary>
        public bool Evaluate(IEnumerable<QCItem> qcItems, List<ResultRow> input, int? excitationWavelength, int? emissionWavelength, List<ResultRow> output, Dictionary<string, List<double>> calculatedExpressions, List<QCItemError> errors, List<R2Object> r2Values)
        {
            // Runs once, before any rule, so that every rule below sees variables built from this
            // input and wavelength filter.
            _tokenizerFactory.FormulaVariableTokenizer.CreateVariables(input, excitationWavelength, emissionWavelength);
            // Only complete rules consume an index. For rules A (complete), B (incomplete) and C
            // (complete), A gets 0 and C gets 1. This index ties errors and result rows back to
            // the rule.
            int ruleIndex = 0;
            foreach (QCItem qcItem in qcItems)
            {
                if (!qcItem.IsRuleComplete()) { continue; }

                Tuple<int, QCItem> qcRule = new Tuple<int, QCItem>(ruleIndex, qcItem);

                EvaluateQCRule(qcRule, input, excitationWavelength, emissionWavelength, output, calculatedExpressions, errors, r2Values);

                ruleIndex++;
            }

            return true;
        }

        /// <summary>
        /// Builds a QualityControlResultRow. With an input row, the row is derived from it via
        /// ResultRow.Construct and keeps the measured value as ParentValue. Callers pass only rows
        /// whose Value was already checked as non-null. Text and Color come from the rule's passed
        /// or failed settings.
        /// </summary>
        private static void AddResultRow(List<ResultRow> output, Tuple<int, QCItem> qcRule, bool passed, double value, string tag, string comparison, ResultRow inputRow = null)
        {
            QualityControlResultRow row;
            if (inputRow != null)
            {
                row = ResultRow.Construct<ResultRow, QualityControlResultRow>(inputRow);
                row.ParentValue = inputRow.Value.Value;
            }
            else
            {
                row = new QualityControlResultRow();
            }

            QCItem qcRuleItem = qcRule.Item2;

            row.Tag = tag;
            row.Passed = passed;
            row.Rule = qcRuleItem.GetQCRuleString();
            row.Text = row.Passed ? qcRuleItem.TextPassed : qcRuleItem.TextFailed;
            row.Color = row.Passed ? qcRuleItem.ColorPassed : qcRuleItem.ColorFailed;
            // The stored value always gets an empty unit and the ExpressionXFactor type, whatever
            // the input row carried.
            row.Value = new ÜberValue { Value = value, ResultValueType = ResultValueTypes.ExpressionXFactor, Unit = string.Empty };
            row.RuleIndex = qcRule.Item1;
            row.Comparison = comparison;
            output.Add(row);
        }

        /// <summary>
        /// Dispatches on subject. Collection subjects compare input rows directly, Order and R2
        /// have their own paths, and every other subject goes through CalculateResultRow, either
        /// once or once per wildcard variable.
        /// </summary>
        private void EvaluateQCRule(Tuple<int, QCItem> qcRule, IEnumerable<ResultRow> input, int? excitationWavelength,
                                             int? emissionWavelength, List<ResultRow> output, Dictionary<string, List<double>> calculatedExpressions, List<QCItemError> errors, List<R2Object> r2Values)
        {
            QCItem qcRuleItem = qcRule.Item2;

            switch (qcRuleItem.QCSubject)
            {
                case QCSubject.ResultSample:
                case QCSubject.WellSampleValue:
                    EvaluateCollection(input, excitationWavelength, emissionWavelength, output, calculatedExpressions, qcRule, errors);
                    break;
                case QCSubject.Order:
                    CalculateOrder(output, calculatedExpressions, qcRule, errors);
                    break;
                case QCSubject.R2:
                    CalculateR2(output, qcRule, r2Values, errors);
                    break;
                default:
                    // Generic rules expand to one evaluation per actual variable. Non-generic
                    // rules are evaluated a single time with no variable substitution.
                    if (qcRuleItem.IsRuleGeneric())
                    {
                        CalculateGeneric(input, excitationWavelength, emissionWavelength, output, calculatedExpressions, qcRule, errors);
                    }
                    else
                    {
                        CalculateResultRow(output, calculatedExpressions, qcRule, errors);
                    }
                    break;
            }
        }

        /// <summary>
        /// Compares each qualifying input row's own value against limits that are evaluated once
        /// for the whole rule. A ResultSample rule that is not scoped to all samples must name one
        /// sample set in XFactor, and only rows of that sample are checked.
        /// </summary>
        private void EvaluateCollection(IEnumerable<ResultRow> input, int? excitationWavelength, int? emissionWavelength, List<ResultRow> output, Dictionary<string, List<double>> calculatedExpressions, Tuple<int, QCItem> qcRule, List<QCItemError> errors)
        {
            QCItem qcRuleItem = qcRule.Item2;
            bool isScopeAllSamples = qcRuleItem.IsScopeAllSamples();
            if (qcRuleItem.QCSubject == QCSubject.ResultSample && !isScopeAllSamples)
            {
                if (string.IsNullOrWhiteSpace(qcRuleItem.XFactor))
                {
                    errors.Add(new QCItemError { Message = Calculations.QCErrorCouldNotParseSampleName, RuleIndex = qcRule.Item1, Rule = qcRuleItem.GetQCRuleString() });
                    return;
                }
            }

            string sampleName = string.Empty;
            if (qcRuleItem.QCSubject == QCSubject.ResultSample && !isScopeAllSamples)
            {
                // The sample name is read from text ending in " SET]". For "[Blank SET]" the index
                // is 6 and Substring(1, 5) yields "Blank". The first character is skipped whatever
                // it is.
                int setSuffixIndex = qcRuleItem.XFactor.IndexOf(" SET]");
                if (setSuffixIndex == -1)
                {
                    errors.Add(new QCItemError { Message = string.Format(Calculations.QCErrorVariableNotCollectionOfReplicates, qcRuleItem.QCSubject.Translate(), qcRuleItem.XFactor), RuleIndex = qcRule.Item1, Rule = qcRuleItem.GetQCRuleString() });
                    return;
                }

                sampleName = qcRuleItem.XFactor.Substring(1, setSuffixIndex - 1);
                if (string.IsNullOrWhiteSpace(sampleName))
                {
                    errors.Add(new QCItemError { Message = Calculations.QCErrorCouldNotParseSampleName, RuleIndex = qcRule.Item1, Rule = qcRuleItem.GetQCRuleString() });
                    return;
                }
            }

            // Limits are evaluated without a variable name here, so a wildcard in any limit has
            // nothing to be substituted with and the rule is rejected.
            if (qcRuleItem.LowerLimit.IsFormulaGeneric() || qcRuleItem.UpperLimit.IsFormulaGeneric() || qcRuleItem.CenterPoint.IsFormulaGeneric() || qcRuleItem.MaxDeviation.IsFormulaGeneric())
            {
                errors.Add(new QCItemError
                {
                    Message = string.Format(Calculations.QCErrorWildcardNotAllowed, QCSubject.WellSampleValue.Translate(), QCSubject.ResultSample.Translate()),
                    RuleIndex = qcRule.Item1,
                    Rule = qcRuleItem.GetQCRuleString()
                });
                return;
            }

            double lower;
            double upper;
            double center;
            double delta;
            // When a limit cannot be evaluated, no rows are emitted for this rule. The reason has
            // already been logged in errors by EvaluateFormula.
            if (GetComparisonValues(qcRule, calculatedExpressions, errors, null, out lower, out upper, out center, out delta))
            {
                string comparisonText = qcRuleItem.GetComparisonString(lower, upper, center, delta, double.NaN);
                foreach (ResultRow resultRow in input)
                {
                    // Skips rows without a sample, replicate, plate or plate template, rows that
                    // are disabled or saturated, and rows whose value is missing, NaN or infinite.
                    // A wavelength filter applies only when it is non-null, so null accepts any
                    // wavelength.
                    if (resultRow.Sample == null || resultRow.Replicate == null || resultRow.Disabled || resultRow.Saturated || resultRow.Value == null || Double.IsNaN(resultRow.Value.Value) ||
                        Double.IsInfinity(resultRow.Value.Value) || (excitationWavelength != null && resultRow.ExcitationWavelength != excitationWavelength) || (emissionWavelength != null && resultRow.EmissionWavelength != emissionWavelength) || resultRow.Plate == null || resultRow.Plate.PlateTemplate == null)
                    {
                        continue;
                    }

                    // The sample name match ignores case, using the invariant culture.
                    if (qcRuleItem.QCSubject == QCSubject.ResultSample && !isScopeAllSamples && (string.IsNullOrWhiteSpace(resultRow.Sample.Name) || !resultRow.Sample.Name.Equals(sampleName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        continue;
                    }

                    // Filter plates are tagged by plate name. Other plates use a well-based symbol
                    // when the row has a well, and fall back to the sample name otherwise.
                    string tag;
                    if (resultRow.Plate.PlateTemplate.Type == PlateTemplateType.Filter)
                    {
                        tag = resultRow.Plate.Name.ToSymbol();
                    }
                    else if (resultRow.Well != null)
                    {
                        tag = ReaderCommonHelpers.ToSymbol(resultRow.Sample.Name, resultRow.Well.WellLocationX, resultRow.Well.WellLocationY, resultRow.Plate.PlateTemplate.WellCountY);
                    }
                    else
                    {
                        tag = resultRow.Sample.Name.ToSymbol();
                    }

                    bool passed = Compare(qcRule.Item2.Comparison, resultRow.Value.Value, lower, upper, center, delta);
                    AddResultRow(output, qcRule, passed, resultRow.Value.Value, tag, comparisonText, resultRow);
                }
            }
        }

        /// <summary>
        /// Emits one result per resolved variable, using the variable's extracted symbol as the
        /// tag. An unresolvable rule yields an empty list, so only the error from
        /// GetActualVariables remains.
        /// </summary>
        private void CalculateGeneric(IEnumerable<ResultRow> input, int? excitationWavelength, int? emissionWavelength, List<ResultRow> output, Dictionary<string, List<double>> calculatedExpressions, Tuple<int, QCItem> qcRule, List<QCItemError> errors)
        {
            IEnumerable<string> variables = GetActualVariables(input, excitationWavelength, emissionWavelength, qcRule, errors);

            foreach (string variable in variables)
            {
                string symbol = variable.ExtractSymbol();
                CalculateResultRow(output, calculatedExpressions, qcRule, errors, variable, symbol);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: all samples first, then each replicate of all samples, then
        /// the replicates of one named sample. When none applies, an error is recorded and an empty
        /// list is returned.
        /// </summary>
        private IEnumerable<string> GetActualVariables(IEnumerable<ResultRow> input, int? excitationWavelength, int? emissionWavelength, Tuple<int, QCItem> qcRule, List<QCItemError> errors)
        {
            QCItem qcRuleItem = qcRule.Item2;
            if (qcRuleItem.IsRuleAllSamples())
            {
                return _tokenizerFactory.FormulaVariableTokenizer.VariableProvider.AllSampleVariables;
            }

            if (qcRuleItem.IsRuleEachReplicateOfAllSamples())
            {
                return _tokenizerFactory.FormulaVariableTokenizer.VariableProvider.AllReplicateVariables;
            }

            string sampleName = qcRuleItem.GetSampleNameForGenericReplicate();
            if (!string.IsNullOrWhiteSpace(sampleName))
            {
                return _tokenizerFactory.FormulaVariableTokenizer.VariableProvider.GetReplicateVariables(sampleName);
            }

            errors.Add(new QCItemError { Message = Calculations.QCErrorVariableName, Rule = qcRuleItem.GetQCRuleString(), VariableName = sampleName, RuleIndex = qcRule.Item1 });
            return new List<string>();
        }

        private void CalculateR2(List<ResultRow> output, Tuple<int, QCItem> qcRule, List<R2Object> r2Values, List<QCItemError> errors)
        {
            QCItem qcRuleItem = qcRule.Item2;
            double qcLimit = 0;
            // The limit is parsed with the current culture. If it is unparsable, the rule silently
            // produces no rows and no error.
            if (!double.TryParse(qcRuleItem.R2Limit, out qcLimit))
            {
                return;
            }

            foreach (R2Object r2Item in r2Values)
            {
                // A NaN or infinite R² always fails. Otherwise the value must be at least the
                // limit: with 0.98, a value of 0.985 passes and 0.97 fails.
                if (double.IsNaN(r2Item.R2Value) || double.IsInfinity(r2Item.R2Value) || r2Item.R2Value < qcLimit)
                {
                    AddResultRow(output, qcRule, false, r2Item.R2Value, r2Item.GroupName, null);
                }
                else
                {
                    AddResultRow(output, qcRule, true, r2Item.R2Value, r2Item.GroupName, null);
                }
            }
        }

        /// <summary>
        /// Checks that the listed formulas strictly increase. Each item's row records the result of
        /// comparing it with its predecessor, and the first item takes the result of the first
        /// pair. For A=1, B=3, C=2: A passes with "A (1)", B passes with "A (1) &lt; B (3)", and C
        /// fails with "A (1) &lt; B (3) &lt; C (2)".
        /// </summary>
        private void CalculateOrder(List<ResultRow> output, Dictionary<string, List<double>> calculatedExpressions, Tuple<int, QCItem> qcRule, List<QCItemError> errors)
        {
            IEnumerable<string> orderedItems = qcRule.Item2.GetQCOrderItems();
            int itemCount = orderedItems.Count();
            if (itemCount <= 0)
            {
                return;
            }

            string firstItem = orderedItems.First();
            string comparisonText = string.Empty;
            double previousItemValue = EvaluateFormula(firstItem, errors, qcRule.Item1);
            comparisonText = string.Format("{0} ({1})", firstItem, previousItemValue);
            // A single item has nothing to compare against and always passes.
            if (itemCount == 1)
            {
                AddResultRow(output, qcRule, true, previousItemValue, firstItem, comparisonText);
                return;
            }

            bool firstItemAdded = false;
            foreach (string nextItem in orderedItems.Skip(1))
            {
                double nextItemValue = EvaluateFormula(nextItem, errors, qcRule.Item1);
                // Any NaN makes this comparison false, so a failed evaluation fails the pair it
                // belongs to.
                bool passed = previousItemValue < nextItemValue;

                // The first item's row is written only once, inside the loop, because its pass
                // flag comes from the first pair.
                if (!firstItemAdded)
                {
                    AddResultRow(output, qcRule, passed, previousItemValue, firstItem, comparisonText);
                    firstItemAdded = true;
                }

                comparisonText += " < " + string.Format("{0} ({1})", nextItem, nextItemValue);

                AddResultRow(output, qcRule, passed, nextItemValue, nextItem, comparisonText);
                previousItemValue = nextItemValue;
            }
        }

        /// <summary>
        /// Substitutes the actual variable only when one is given and the formula is a wildcard.
        /// The cache key is the formula as written, so for a wildcard formula only the value from
        /// the first substituted variable is stored.
        /// </summary>
        private double EvaluateFormula(string formula, Dictionary<string, List<double>> calculatedExpressions, List<QCItemError> errors, int ruleIndex, string actualVariableName)
        {
            double value = double.NaN;

            if (!string.IsNullOrWhiteSpace(actualVariableName) && formula.IsFormulaGeneric())
            {
                string actualFormula = formula.InsertActualVariable(actualVariableName);
                value = EvaluateFormula(actualFormula, errors, ruleIndex);
            }
            else
            {
                value = EvaluateFormula(formula, errors, ruleIndex);
            }

            if (!calculatedExpressions.ContainsKey(formula))
            {
                calculatedExpressions[formula] = new List<double>() { value };
            }

            return value;
        }

        /// <summary>
        /// Reduces a calculation to one scalar and returns NaN with an error for zero or several
        /// values. A single NaN from CalculateFormula passes through, since that error is already
        /// logged. An empty array produces two NoResult errors, one from each method.
        /// </summary>
        private double EvaluateFormula(string formula, List<QCItemError> errors, int ruleIndex)
        {
            double value = double.NaN;
            List<double> values = CalculateFormula(formula, errors, ruleIndex);
            if (values.Count == 1)
            {
                value = values[0];
            }
            else if (values.Count == 0)
            {
                errors.Add(new QCItemError { Message = string.Format(Calculations.QCErrorEvaluateFormulaNoResult, StepName, formula), Formula = formula, RuleIndex = ruleIndex });
            }
            else
            {
                errors.Add(new QCItemError { Message = string.Format(Calculations.QCErrorEvaluateFormulaResultIsCollection, StepName, formula), Formula = formula, RuleIndex = ruleIndex });
            }

            return value;
        }

        /// <summary>
        /// Returns every array element of a numeric result. A calculator error or a non-numeric
        /// result gives a one-element NaN list plus an error. An empty array gives an empty list
        /// plus an error.
        /// </summary>
        private List<double> CalculateFormula(string formula, List<QCItemError> errors, int ruleIndex)
        {
            List<double> values = new List<double>();
            IOperand result = _calculator.Calculate(formula);
            if (!result.HasError)
            {
                DoubleOperand doubleOperand = result as DoubleOperand;
                if (doubleOperand != null)
                {
                    if (doubleOperand.ArraySize == 0)
                    {
                        errors.Add(new QCItemError { Message = string.Format(Calculations.QCErrorEvaluateFormulaNoResult, StepName, formula), Formula = formula, RuleIndex = ruleIndex });
                    }
                    else
                    {
                        return new List<double>(doubleOperand.Array);
                    }
                }
                else
                {
                    values.Add(double.NaN);
                    errors.Add(new QCItemError { Message = string.Format(Calculations.QCErrorEvaluateFormulaNotANumber, StepName, formula), Formula = formula, RuleIndex = ruleIndex });
                }
            }
            else
            {
                values.Add(double.NaN);
                errors.Add(new QCItemError { Message = Calculations.QCErrorCannotEvaluateValueFormula, OriginalError = result.Error, Formula = formula, RuleIndex = ruleIndex });
            }


            return values;
        }

        /// <summary>
        /// Evaluates only the limits the comparison needs; all others stay NaN. A blank needed
        /// limit also stays NaN yet the method still returns true, which lets Compare fail that
        /// check. It returns false as soon as an evaluated limit is NaN.
        /// </summary>
        private bool GetComparisonValues(Tuple<int, QCItem> qcRule, Dictionary<string, List<double>> calculatedExpressions, List<QCItemError> errors, string actualVariableName, out double lower, out double upper, out double center, out double delta)
        {
            lower = double.NaN;
            upper = double.NaN;
            center = double.NaN;
            delta = double.NaN;

            QCItem qcRuleItem = qcRule.Item2;
            QCComparison qcComparison = qcRuleItem.Comparison;

            if (qcComparison == QCComparison.Greater || qcComparison == QCComparison.GreaterOrEqual || qcComparison == QCComparison.Inside || qcComparison == QCComparison.InsideOrEqual)
            {

                if (!string.IsNullOrWhiteSpace(qcRuleItem.LowerLimit))
                {
                    lower = EvaluateFormula(qcRuleItem.LowerLimit, calculatedExpressions, errors, qcRule.Item1, actualVariableName);
                    if (double.IsNaN(lower))
                    {
                        return false;
                    }
                }
            }

            if (qcComparison == QCComparison.Smaller || qcComparison == QCComparison.SmallerOrEqual || qcComparison == QCComparison.Inside || qcComparison == QCComparison.InsideOrEqual)
            {
                if (!string.IsNullOrWhiteSpace(qcRuleItem.UpperLimit))
                {
                    upper = EvaluateFormula(qcRuleItem.UpperLimit, calculatedExpressions, errors, qcRule.Item1, actualVariableName);
                    if (double.IsNaN(upper))
                    {
                        return false;
                    }
                }
            }

            if (qcComparison == QCComparison.DeviationPositive || qcComparison == QCComparison.DeviationNegative)
            {
                // Deviation limits are used only when both CenterPoint and MaxDeviation are filled
                // in; otherwise both stay NaN.
                if (!string.IsNullOrWhiteSpace(qcRuleItem.CenterPoint) && !string.IsNullOrWhiteSpace(qcRuleItem.MaxDeviation))
                {
                    center = EvaluateFormula(qcRuleItem.CenterPoint, calculatedExpressions, errors, qcRule.Item1, actualVariableName);
                    if (double.IsNaN(center))
                    {
                        return false;
                    }

                    string maxDeviationString = qcRuleItem.MaxDeviation;
                    if (maxDeviationString != null)
                    {
                        // Only MaxDeviation is normalised. Under a comma-decimal culture, "5,5"
                        // becomes "5.5" before evaluation. When the culture already uses ".",
                        // nothing changes.
                        maxDeviationString = maxDeviationString.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
                    }
                    delta = EvaluateFormula(maxDeviationString, calculatedExpressions, errors, qcRule.Item1, actualVariableName);
                    if (double.IsNaN(delta))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Any NaN operand that the chosen comparison needs makes it fail. An unknown comparison
        /// throws ArgumentException.
        /// </summary>
        private bool Compare(QCComparison comparison, double value, double lower, double upper, double center, double delta)
        {
            bool passed = false;
            switch (comparison)
            {
                case QCComparison.Greater:
                    if (!double.IsNaN(lower) && !double.IsNaN(value) && lower < value)
                    {
                        passed = true;
                    }
                    break;
                case QCComparison.GreaterOrEqual:
                    if (!double.IsNaN(lower) && !double.IsNaN(value) && lower <= value)
                    {
                        passed = true;
                    }
                    break;
                case QCComparison.Smaller:
                    if (!double.IsNaN(upper) && !double.IsNaN(value) && value < upper)
                    {
                        passed = true;
                    }
                    break;
                case QCComparison.SmallerOrEqual:
                    if (!double.IsNaN(upper) && !double.IsNaN(value) && value <= upper)
                    {
                        passed = true;
                    }
                    break;
                case QCComparison.Inside:
                case QCComparison.InsideOrEqual:
                    // Inside and InsideOrEqual both include the bounds and add a relative
                    // tolerance of 1e-6. With lower 10 and upper 20, values from 9.99999 to
                    // 20.00002 pass.
                    if (!double.IsNaN(lower) && !double.IsNaN(value) && !double.IsNaN(upper) && lower * 0.999999 <= value && value <= upper * 1.000001)
                    {
                        passed = true;
                    }
                    break;
                case QCComparison.DeviationPositive:
                case QCComparison.DeviationNegative:
                    // Delta is a percentage of the center, and both deviation kinds test the
                    // absolute distance. With center 100 and delta 5, values from 95 to 105 pass.
                    if (!double.IsNaN(value) && !double.IsNaN(center) && !double.IsNaN(delta) && Math.Abs(value - center) <= Math.Abs(center * delta / 100))
                    {
                        passed = true;
                    }
                    break;
                default:
                    throw new ArgumentException("Unknown comparison");
            }
            return passed;
        }

        /// <summary>
        /// Computes one scalar for the rule's subject and then compares it against the limits. The
        /// tag defaults to XFactor as written unless a tag is passed in or TwoSampleAbsDiff builds
        /// its own.
        /// </summary>
        private void CalculateResultRow(List<ResultRow> output, Dictionary<string, List<double>> calculatedExpressions, Tuple<int, QCItem> qcRule, List<QCItemError> errors, string actualVariableName = null, string tag = null)
        {
            QCItem qcRuleItem = qcRule.Item2;

            string xFactor = string.Empty;
            string yFactor = string.Empty;
            string resultFormula;
            string comparisonText = string.Empty;

            bool genericXFactor = qcRuleItem.XFactor.IsFormulaGeneric();
            bool genericYFactor = false;

            if (genericXFactor)
            {
                xFactor = qcRuleItem.XFactor.InsertActualVariable(actualVariableName);
            }
            else
            {
                xFactor = qcRuleItem.XFactor;
            }

            double value1 = double.NaN;
            double value2 = double.NaN;
            List<double> values = new List<double>();
            switch (qcRuleItem.QCSubject)
            {
                // The value is cached under the substituted formula text.
                case QCSubject.Value:
                    value1 = EvaluateFormula(xFactor, errors, qcRule.Item1);
                    resultFormula = string.Format("\"Value of {0}\" is \"{1}\"", xFactor, value1);

                    if (!calculatedExpressions.ContainsKey(xFactor))
                    {
                        calculatedExpressions[xFactor] = new List<double>() { value1 };
                    }
                    break;
                case QCSubject.TwoSampleAbsDiff:
                    // A wildcard factor is wrapped in AVG, so a variable holding several
                    // replicates still reduces to one number.
                    if (genericXFactor)
                    {
                        xFactor = string.Format("AVG({0})", qcRuleItem.XFactor.InsertActualVariable(actualVariableName));
                    }

                    genericYFactor = qcRuleItem.YFactor.IsFormulaGeneric();

                    if (genericYFactor)
                    {
                        yFactor = string.Format("AVG({0})", qcRuleItem.YFactor.InsertActualVariable(actualVariableName));
                    }
                    else
                    {
                        yFactor = qcRuleItem.YFactor;
                    }

                    value1 = EvaluateFormula(xFactor, errors, qcRule.Item1);

                    // Only non-wildcard factors are cached here, keyed by their literal text.
                    if (!genericXFactor && !calculatedExpressions.ContainsKey(xFactor))
                    {
                        calculatedExpressions[xFactor] = new List<double>() { value1 };
                    }

                    value2 = EvaluateFormula(yFactor, errors, qcRule.Item1);

                    if (!genericYFactor && !calculatedExpressions.ContainsKey(yFactor))
                    {
                        calculatedExpressions[yFactor] = new List<double>() { value2 };
                    }

                    // value1 is reused to hold the result. For x 12.5 and y 10 it becomes 2.5, and
                    // the tag reads "ABS(x - y)".
                    value1 = Math.Abs(value1 - value2);
                    resultFormula = string.Format("\"Difference between {0} and {1}\" is ABS({2} - {3}) = \"{4}\"", xFactor, yFactor, value1, value2, value1);
                    tag = string.Format("ABS({0} - {1})", xFactor, yFactor);
                    break;
                case QCSubject.AverageValue:
                    // The factor's raw values serve only to build display text. The compared value
                    // comes from the AVG formula, and the same pattern holds for SD and CV below.
                    values = EvaluateFactor(xFactor, calculatedExpressions, errors, qcRule.Item1);
                    value1 = EvaluateFormula(string.Format("AVG({0})", xFactor), errors, qcRule.Item1);

                    resultFormula = string.Format("\"Average of ({0})\" is \"{1}\"", FormatDoubleList(values), value1);
                    break;
                case QCSubject.StandardDeviationValue:
                    values = EvaluateFactor(xFactor, calculatedExpressions, errors, qcRule.Item1);
                    value1 = EvaluateFormula(string.Format("SD({0})", xFactor), errors, qcRule.Item1);

                    resultFormula = string.Format("\"SD of ({0})\" is \"{1}\"", FormatDoubleList(values), value1);
                    break;
                case QCSubject.CoefficientOfVariation:
                    values = EvaluateFactor(xFactor, calculatedExpressions, errors, qcRule.Item1);
                    value1 = EvaluateFormula(string.Format("CV({0})", xFactor), errors, qcRule.Item1);
                    resultFormula = string.Format("\"CV of ({0})\" is \"{1}\"", FormatDoubleList(values), value1);
                    break;
                default:
                    // EvaluateQCRule sends collection, Order and R2 subjects elsewhere, so only
                    // the cases above are expected to reach this switch.
                    throw new ArgumentOutOfRangeException("No value formula string for this type of subject");
            }

            double lower;
            double upper;
            double center;
            double delta;
            // Comparison is skipped if any error in the list carries this rule's index. Once one
            // variable of a wildcard rule fails, later variables of that rule emit no rows.
            if (!errors.Any(e => e.RuleIndex == qcRule.Item1) && GetComparisonValues(qcRule, calculatedExpressions, errors, actualVariableName, out lower, out upper, out center, out delta))
            {
                comparisonText = qcRuleItem.GetComparisonString(lower, upper, center, delta, double.NaN);
                bool passed = Compare(qcRule.Item2.Comparison, value1, lower, upper, center, delta);
                AddResultRow(output, qcRule, passed, value1, string.IsNullOrWhiteSpace(tag) ? qcRuleItem.XFactor : tag, comparisonText);
            }
        }

        /// <summary>
        /// Joins the values with single spaces using current-culture formatting. For [1.5, 2, 3]
        /// the result is "1.5 2 3", and an empty list gives an empty string.
        /// </summary>
        private string FormatDoubleList(List<double> list)
        {
            if (list.Count > 0)
            {
                StringBuilder builder = new StringBuilder(string.Format("{0}", list[0]));
                foreach (double value in list.Skip(1))
                {
                    builder.Append(string.Format(" {0}", value));
                }

                return builder.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Lookup order is the cache first, then the variable provider, then the calculator. A
        /// cached list is returned as the same instance, so callers should only read it.
        /// </summary>
        private List<double> EvaluateFactor(string factor, Dictionary<string, List<double>> calculatedExpressions, List<QCItemError> errors, int ruleIndex)
        {
            List<double> values = new List<double>();

            if (calculatedExpressions.ContainsKey(factor))
            {
                values = calculatedExpressions[factor];
            }
            else
            {
                if (_tokenizerFactory.FormulaVariableTokenizer.VariableProvider.IsVariable(factor))
                {
                    values = _tokenizerFactory.FormulaVariableTokenizer.VariableProvider.GetValues(factor);
                }
                else
                {
                    values = CalculateFormula(factor, errors, ruleIndex);
                }
            }

            return values;
        }

    }
}
