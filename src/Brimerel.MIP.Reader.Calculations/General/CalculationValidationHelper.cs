using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.Calculations.General
{
    /// <summary>
    /// Provides methods to assist in validating offline calculations.
    /// </summary>
    public static class CalculationValidationHelper
    {
        #region Public Static Methods

        /// <summary>
        /// Validates the sample and replicate selections on a step, either its formula variables or where applicable its sample/sample group. Returns error if the variable has no selection.
        /// </summary>
        /// <param name="step">Step to be validated. If it contains an variables, they will be validated based on its sample group selection.</param>
        /// <param name="plateLayout">The plate layout belonging to the step.</param>
        /// <param name="errors">List of validation errors.</param>
        /// <returns>True if no error.</returns>
        public static bool ValidateVariablesSampleAndReplicate(FormulaStep step, PlateLayout plateLayout, List<ValidationError> errors)
        {          
            string error = null;           
            // Counted before the loop, so the result reflects only errors added by this call.
            // Entries already in the list do not make it fail.
            var errorCount = errors.Count;
            for (int index = 0; index < step.Variables.Count; index++)
            {
                // Every variable is checked, so one step can add several errors. CollectionIndex
                // ties each error to its variable's position.
                if (ValidateSampleAndReplicate(step.Variables[index], step.SampleGroups, plateLayout, out error) == false)
                {
                    var validationError = new ValidationError
                    {
                        Category = ValidationErrorCategory.Calculation,
                        Message = error,
                        Property = nameof(step.Variables),
                        CollectionIndex = index,
                        Severity = Severity.Error,
                        StepId = step.Id
                    };
                    errors.Add(validationError);
                }
            }
            return errors.Count == errorCount;
        }

        /// <summary>
        /// Validates the sample group selections on a step which are supposed to belong to the plate layout. 
        /// </summary>
        /// <param name="plateLayout">Layout belonging to the step.</param>
        /// <param name="errors">List of validation errors.</param>
        /// <param name="step">The step.</param>
        /// <returns>True if no error.</returns>
        public static bool ValidateSampleGroups(FormulaStep step, PlateLayout plateLayout, List<ValidationError> errors)
        {
            string error = null;
            // Only the first sample group missing from the layout is reported.
            if (ValidateSampleGroups(step.SampleGroups, plateLayout, out error) == false)
            {
                var validationError = new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Message = error,
                    Property = nameof(step.SampleGroups),
                    Severity = Severity.Error,
                    StepId = step.Id
                };
                errors.Add(validationError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the sample group selections on a step which are supposed to belong to the plate layout. 
        /// </summary>
        /// <param name="sampleGroups">List of sample groups.</param>
        /// <param name="plateLayout">Layout belonging to the step.</param>
        /// <param name="error">The result error.</param>
        /// <returns>True if the list is empty or if every sample group belongs to the plate layout.</returns>
        public static bool ValidateSampleGroups(List<SampleGroup> sampleGroups, PlateLayout plateLayout, out string error)
        {
            error = null;
            // Groups are matched by Id. An empty selection passes, while an empty layout group
            // list fails any non-empty selection.
            var missingSampleGroup = sampleGroups.FirstOrDefault(x => plateLayout.SampleGroups.All(y => x.Id != y.Id));
            if (missingSampleGroup != null)
            {
                error = string.Format(Resources.Calculations.CalculationErrorSampleGroupDoesNotExist, missingSampleGroup.Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the sample and replicate selections on a variable which are supposed to belong to the step's sample group and the layout.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="sampleGroups">List of sample groups.</param>
        /// <param name="plateLayout">The plate layout belonging to the step.</param>
        /// <param name="error">The result error.</param>
        /// <returns>True if variable is valid: if both sample and replicate are null, or if they are different than null and they belong on the step's sample group under layout</returns>
        public static bool ValidateSampleAndReplicate(FormulaVariable variable, List<SampleGroup> sampleGroups, PlateLayout plateLayout, out string error)
        {
            return ValidateSampleAndReplicate(variable.Sample, variable.Replicate, sampleGroups, plateLayout, out error);
        }

        /// <summary>
        /// Validates the sample and replicate are supposed to belong to the step's sample group and the layout.
        /// </summary>
        /// <param name="sample">The sample to be validated.</param>
        /// <param name="replicate">The replicate to be validated.</param>
        /// <param name="sampleGroups">List of sample groups.</param>
        /// <param name="plateLayout">The plate layout belonging to the step.</param>
        /// <param name="error">The result error.</param>
        /// <returns>True if variable is valid: if both sample and replicate are null, or if they are different than null and they belong on the step's sample group under layout</returns>
        public static bool ValidateSampleAndReplicate(Sample sample, Replicate replicate, List<SampleGroup> sampleGroups, PlateLayout plateLayout, out string error)
        {
            error = null;
            // No selection at all counts as valid.
            if (sample == null && replicate == null)
            {
                return true;
            }
            else
            {
                // The sample must share at least one group Id with the given groups, so an empty
                // groups list rejects any selected sample.
                if (sample != null && sampleGroups.FirstOrDefault(x => sample.Groups.Any(y => y.Id == x.Id)) == null)
                {
                    error = string.Format(Resources.Calculations.CalculationErrorInvalidSampleInGroups, sample.Name);
                    return false;
                }
                // This runs after the group check, so a sample failing both reports only the group
                // error.
                if (sample != null && plateLayout.GetAllSamples(true).Any(x => x.Id == sample.Id) == false)
                {
                    error = string.Format(Resources.Calculations.CalculationErrorInvalidSample, sample.Name);
                    return false;
                }

                // A replicate needs a selected sample with the same Id as its own sample. "<>"
                // takes the place of the sample name when none is selected.
                if (replicate != null && (sample == null || sample.Id != replicate.Sample.Id))
                {
                    error = string.Format(Resources.Calculations.CalculationErrorInvalidReplicate, replicate.Name, sample != null ? sample.Name : "<>");
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
