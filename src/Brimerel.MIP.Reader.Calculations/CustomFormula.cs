/*
 * Evaluates the step's formula once per sample group and gathers the rows produced into this
 * step's result item. Initialize must run first, because it wires the variable provider into the
 * tokenizer factory and calculator. RetrieveStepParameters then supplies the formula, variables,
 * groups and result tree. Calculate resets the item, validates the sample groups and variables,
 * and then, for each group, updates the provider before evaluating the formula. Rows from a
 * result-item outcome are retagged with that group and appended. Errors collect in the shared
 * Errors list, and any error clears all produced rows.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.General;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    /// <summary>
    /// Performs calculations according to Custom Formula step setups.
    /// </summary>
    public class CustomFormula : CalculationBase
    {
        private string _formula;
        private FormulaCalculator _calculator;
        private TokenizerFactory _tokenizerFactory;
        private CustomFormulaVariableProvider _variableProvider;
        private List<SampleGroup> _sampleGroups;
        private ResultTree _resultTree;
        private FormulaVariableValidator _variableValidator;
        private List<FormulaVariable> _variables;

        /// <summary>
        /// Performs the required initiailzation after the calculation is instantiated.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _variableValidator = new FormulaVariableValidator();
            _variableProvider = new CustomFormulaVariableProvider();
            // The provider instance that CalculateSampleGroup updates for each group is the same
            // one passed into the tokenizer factory that the calculator is built on.
            _tokenizerFactory = new TokenizerFactory(_variableProvider);
            _calculator = new FormulaCalculator(_tokenizerFactory);
        }

        /// <summary>
        /// Get the required calculation parameters based on the step definition.
        /// </summary>
        /// <param name="tree"></param>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);

            var step = (CustomFormulaStep)Step;
            // A null formula is evaluated as an empty string.
            _formula = step.Formula ?? string.Empty;
            _sampleGroups = step.SampleGroups;
            _variables = step.Variables;
            _resultTree = tree;
        }

        #region Overload

        /// <summary>
        /// Evaluates the formula for each SampleGroup definition.
        /// </summary>
        /// <returns></returns>
        public override bool Calculate()
        {
            ResetResultItem();
            if (!Validate())
            {
                return false;
            }

            foreach (var sampleGroup in _sampleGroups)
            {
                if (!CalculateSampleGroup(sampleGroup))
                {
                    break;
                }
            }

            // Rows added by groups that succeeded before a failure are discarded, so output is all
            // or nothing.
            var success = Errors.Count == 0;
            if (!success)
            {
                Item.ResultData.Clear();
            }

            return success;
        }

        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            return false;
        }

        private void ResetResultItem()
        {
            Errors.Clear();
            Item.ResultData.Clear();
            Item.IsKinetic = false;
            Item.IsMultipoint = false;
            // A default wavelength info stays in place unless a group's result replaces it.
            Item.WavelengthInfo = new WavelengthInfo();
        }

        #endregion

        #region Validation

        private bool Validate()
        {
            // Its return value is not used. Any sample group errors are already in Errors and make
            // the count check below fail, yet variable validation still runs so both kinds are
            // reported together.
            ValidateSampleGroups();
            if (!_variableValidator.Validate(this, _variables, _resultTree, _sampleGroups, PlateLayout, out var errors))
            {
                var validationErrors =
                    errors.Select(x => new ValidationError
                                       {
                                           Category = ValidationErrorCategory.Calculation, CollectionIndex = x.CollectionIndex,
                                           Message = x.Message, Property = "Variables", Severity=Severity.Error, StepId = Step.Id, StepCausingError = x.StepId
                                       });
                Errors.AddRange(validationErrors);
            }

            return Errors.Count == 0;
        }

        private bool ValidateSampleGroups()
        {
            var validationErrors = new List<ValidationError>();
            if (!CalculationValidationHelper.ValidateSampleGroups(Step as CustomFormulaStep, PlateLayout, validationErrors))
            {
                Errors.AddRange(validationErrors);
            }

            return (validationErrors.Count == 0);
        }

        #endregion

        #region Private Methods

        private bool CalculateSampleGroup(SampleGroup sampleGroup)
        {
            // Variables are rebound for each group before evaluating. A failure is recorded under
            // Variables and stops the remaining groups.
            if (!_variableProvider.Update(_variables, _resultTree, sampleGroup, out var error))
            {
                AddError(error, nameof(CustomFormulaStep.Variables));
                return false;
            }

            var result = _calculator.Calculate(_formula);
            if (result.HasError)
            {
                AddError(result.Error, nameof(CustomFormulaStep.Formula));

                return false;
            }

            // A result of any other operand type adds no rows but still counts as success.
            if (!(result is ResultItemOperand resultItemOperand))
            {
                return true;
            }

            UpdateResultItem(resultItemOperand, sampleGroup);

            return true;
        }

        private void UpdateResultItem(ResultItemOperand result, SampleGroup sampleGroup)
        {
            var rows = result.ResultItem.ResultData;
            // Each produced row's group list is replaced with only the current group.
            rows.ForEach(x => x.SampleGroups = new List<SampleGroup> { sampleGroup });
            Item.ResultData.AddRange(rows);
            // These properties are overwritten by every group's result, so the last successful
            // group's settings win.
            Item.IsKinetic = result.ResultItem.IsKinetic;
            Item.IsMultipoint = result.ResultItem.IsMultipoint;
            Item.WavelengthInfo = result.ResultItem.WavelengthInfo;
            Item.ResultDataType = result.ResultItem.ResultDataType;
        }

        #endregion
    }
}
