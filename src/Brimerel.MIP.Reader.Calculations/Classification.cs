/*
 * Classifies measurement rows by sorting each row's value into a cutoff limit and recording that
 * limit's order number, category and color as a new result row. RetrieveStepParameters must run
 * before Calculate, because it loads the sample groups, limits and wavelengths that every later
 * step reads. Calculate resets state, validates the parent item, wavelength choice and sample
 * groups, and filters rows by wavelength. It then has the limit resolver evaluate the limits,
 * caches their values and builds results group by group. Failures are collected in the shared
 * Errors list, and any non-empty Errors list clears the produced data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.General;
using Brimerel.MIP.Reader.Calculations.StepCalculations.Classification;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    using Brimerel.MIP.Reader.Calculations.Resources;

    /// <summary>
    /// Calculates the classification of a measurement.
    /// </summary>
    public class Classification : CalculationBase, IClassificationCalculation
    {
        /// <summary>
        /// Zero means no wavelength was chosen. It disables filtering on that axis and counts as
        /// unselected in IsWavelengthSelected.
        /// </summary>
        private int _emissionWavelength;
        private int _excitationWavelength;
        private List<SampleGroup> _groups = new List<SampleGroup>();
        private List<CutoffLimit> _limits = new List<CutoffLimit>();
        /// <summary>
        /// The same resolver instance evaluates the limits, resolves each row's limit and reports
        /// limit values, so Evaluate must run before the other two calls.
        /// </summary>
        private ClassificationLimitResolver _limitResolver = new ClassificationLimitResolver();
        private ResultTree _resultTree;

        /// <summary>
        /// Gets or sets the validator used for formula variable inputs.
        /// </summary>
        public FormulaVariableValidator VariableValidator { get; set; }

        /// <summary>
        /// Holds one entry per configured limit. It is refilled only when limit evaluation succeeds
        /// and is emptied at the start of every Calculate.
        /// </summary>
        public IDictionary<CutoffLimit, double> CutoffLimitValues { get; private set; }

        /// <summary>
        /// initializes the instance
        /// </summary>
        public Classification()
        {
            CutoffLimitValues = new Dictionary<CutoffLimit, double>();
            VariableValidator = new FormulaVariableValidator();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Get the required calculation parameters based on the step definition.
        /// </summary>
        /// <param name="tree"></param>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);

            var step = (ClassificationStep)Step;
            _groups = step.SampleGroups;
            _limits = step.CutOffLimits;
            _resultTree = tree;

            // A null step wavelength becomes 0, which means "any wavelength" for filtering.
            _emissionWavelength = step.EmissionWavelength ?? 0;
            _excitationWavelength = step.ExcitationWavelength ?? 0;

            Item.SetResultDataType(ResultDataType.Classification, false);
        }

        /// <summary>
        /// Perform the calculation based on a given set of measurements.
        /// </summary>
        /// <param name="rows">Collection of measurements to use in the calculation.</param>
        /// <param name="targetItem">ResultItem in which to add calculated values.</param>
        /// <returns>true if the calculation was successful, false if the calculation failed.</returns>
        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Clearing Errors first matters because EvaluateLimits and the final success check
            // count every error in the list, not just new ones.
            ResetCalculation();

            if (!Validate())
            {
                return false;
            }

            var wavelengthFilteredRows = GetWavelengthFilteredRows(rows);

            if (!EvaluateLimits(wavelengthFilteredRows))
            {
                return false;
            }

            // Limit values are read only after Evaluate has succeeded, so the cache never reflects
            // a failed evaluation.
            UpdateLimitValues();

            // Processing stops at the first group that fails. Results already added from earlier
            // groups are then removed below, because the error count is non-zero.
            foreach (var group in _groups)
            {
                if (!CalculateSampleGroup(group, wavelengthFilteredRows))
                {
                    break;
                }
            }

            var success = Errors.Count == 0;

            if (!success)
            {
                Item.ResultData.Clear();
            }

            return success;
        }

        /// <summary>
        /// Each wavelength acts as an independent filter. For example, emission 450 and excitation
        /// 0 keeps every row with emission 450, whatever its excitation.
        /// </summary>
        private List<ResultRow> GetWavelengthFilteredRows(List<ResultRow> rows) => rows
                                                                               .Where(
                                                                                      x => (_emissionWavelength == 0 ||
                                                                                            _emissionWavelength ==
                                                                                            x.EmissionWavelength) &&
                                                                                           (_excitationWavelength == 0 ||
                                                                                            _excitationWavelength ==
                                                                                            x.ExcitationWavelength))
                                                                               .ToList();

        /// <summary>
        /// The checks short-circuit in order, so a rejected parent item leaves the wavelength and
        /// sample group checks unrun and unreported.
        /// </summary>
        private bool Validate() => ValidateParentItem() && ValidateWavelength()
                && CalculationValidationHelper.ValidateSampleGroups(Step as ClassificationStep, PlateLayout, Errors);

        private bool ValidateParentItem()
        {
            string error = null;

            // Only the first matching data kind is reported, in the order kinetic, spectral,
            // multipoint, general data.
            if (ParentItem.IsKinetic)
            {
                error = Calculations.KineticDataNotSupported;
            }
            else if (ParentItem.IsSpectral)
            {
                error = Calculations.SpectralDataNotSupported;
            }
            else if (ParentItem.IsMultipoint)
            {
                error = Calculations.MultipointDataNotSupported;
            }
            else if (ParentItem.ResultDataType.HasFlag(ResultDataType.GeneralData))
            {
                error = Calculations.GeneralDataIncompatible;
            }

            var valid = string.IsNullOrEmpty(error);
            if (!valid)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Message = error,
                    Severity=Severity.Error,
                    StepId = Step.Id
                });
            }

            return valid;
        }

        private bool ValidateWavelength()
        {
            string error = null;

            // Only multi-wavelength parents need a selection, and either wavelength being non-zero
            // satisfies it.
            if (ParentItem.IsMultiWavelength && !IsWavelengthSelected())
            {
                error = Calculations.ClassificationWavelengthNotSelected;
            }

            var valid = string.IsNullOrEmpty(error);
            if (!valid)
            {
                // The same message is added once for each wavelength property, so both fields
                // carry the error.
                Errors.Add(
                           new ValidationError
                           {
                               Category = ValidationErrorCategory.Calculation,
                               Property = nameof(ClassificationStep.EmissionWavelength),
                               Message = error,
                               Severity=Severity.Error,
                               StepId = Step.Id
                           });
                Errors.Add(
                           new ValidationError
                           {
                               Category = ValidationErrorCategory.Calculation,
                               Property = nameof(ClassificationStep.ExcitationWavelength),
                               Message = error,
                               Severity=Severity.Error,
                               StepId = Step.Id
                           });
            }

            return valid;
        }

        private bool IsWavelengthSelected() => _emissionWavelength != 0 || _excitationWavelength != 0;

        private bool CalculateSampleGroup(SampleGroup sampleGroup, List<ResultRow> rows)
        {
            // A row is matched by sample group Id. A row belonging to several groups produces a
            // separate result in each group's pass.
            foreach (var row in rows.Where(x => x.SampleGroups.Any(sg => sg.Id == sampleGroup.Id)))
            {
                if (!ProcessRow(row, sampleGroup))
                {
                    return false;
                }
            }

            return true;
        }

        private bool EvaluateLimits(List<ResultRow> sourceRows)
        {
            var limitErrors = new List<ClassificationLimitError>();

            // The resolver is given the parent only when one exists. Otherwise it evaluates
            // without a parent.
            if (ParentItem != null)
            {
                _limitResolver.SetParentItem(ParentItem);
            }

            if (!_limitResolver.Evaluate(_limits, sourceRows, _groups, limitErrors))
            {
                Errors.AddRange(
                                limitErrors.Select(
                                                   x => new ValidationError
                                                   {
                                                       StepId = Step.Id,
                                                       Category = ValidationErrorCategory.Calculation,
                                                       Message = x.Message,
                                                       CollectionIndex = x.CollectionIndex,
                                                       Property = nameof(ClassificationStep.CutOffLimits),
                                                       Severity=Severity.Error
                                                   }));
            }

            // Any error already in the list, not only limit errors, makes this return false.
            return Errors.Count == 0;
        }

        private void ResetCalculation()
        {
            Errors.Clear();
            Item.ResultData.Clear();
            Item.IsKinetic = false;
            Item.IsMultipoint = false;
            // The wavelengths recorded here are those loaded by RetrieveStepParameters, so it must
            // run before Calculate.
            Item.WavelengthInfo = new WavelengthInfo(_excitationWavelength, _emissionWavelength);
            CutoffLimitValues.Clear();
        }

        private bool ProcessRow(ResultRow row, SampleGroup sampleGroup)
        {
            var result = CreateResult(row, sampleGroup);

            // Null means limit resolution failed and the error is already in Errors.
            if (result is null)
            {
                return false;
            }

            Item.ResultData.Add(result);

            return true;
        }

        private ClassificationResultRow CreateResult(ResultRow row, SampleGroup sampleGroup)
        {
            // Every result starts as a string-typed value holding NaN with an empty unit, tagged
            // with only the group being processed.
            var result = ResultRow.Construct<ResultRow, ClassificationResultRow>(row);
            result.Value = new ÜberValue
                           {
                               ResultValueType = ResultValueTypes.String,
                               Unit = ResultUnit.Empty.GetString(),
                               Value = double.NaN
                           };

            result.SampleGroups = new List<SampleGroup> { sampleGroup };

            // Disabled, saturated, missing or NaN rows are still returned, unclassified with a NaN
            // value and no category, so they stay in the output.
            if (row.Disabled || row.Saturated || row.Value == null || double.IsNaN(row.Value.Value))
            {
                return result;
            }
            string error;
            var cutoffLimit = _limitResolver.ResolveLimit(row.Value.Value, _limits, out error);
            if (!string.IsNullOrEmpty(error))
            {
                AddError(error, nameof(ClassificationStep.CutOffLimits));
                return null;
            }

            // The numeric value stores the limit's OrderNum, and a null category name is stored as
            // an empty string.
            result.Value.Value = cutoffLimit.OrderNum;
            result.Category = cutoffLimit.CategoryName ?? string.Empty;
            result.Color = cutoffLimit.Color;

            return result;
        }

        private void UpdateLimitValues()
        {
            CutoffLimitValues.Clear();
            foreach (var limit in _limits)
            {
                // Limits are dictionary keys, so a limit that appears twice keeps only the last
                // value written.
                CutoffLimitValues[limit] = _limitResolver.GetLimitValue(limit);
            }
        }
    }
}
