/*
 * Produces a dilution-corrected copy of each source row, multiplying values of unknown samples by
 * their dilution factor and passing other rows through. Calculate clears earlier output and
 * errors, then rejects parents flagged as general data or sample groups. It then validates and
 * corrects rows in order, stopping at the first row that fails validation, and leaves the result
 * item empty if any error was recorded.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class DilutionCorrection : CalculationBase
    {
        public override void Initialize()
        {
            base.Initialize();
        }

        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            Item.SetResultDataType(ResultDataType.DilutionCorrected, false);
        }

        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            ResetResultItem();
            if (ParentItem.ResultDataType.HasFlag(ResultDataType.GeneralData) || ParentItem.ResultDataType.HasFlag(ResultDataType.SampleGroup))
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Data,
                    Severity = Severity.Error,
                    Message = Resources.Calculations.GeneralDataIncompatible,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            foreach (ResultRow row in sourceRows)
            {
                if (!Evaluate(row))
                {
                    break;
                }
            }
            // Validity comes from Errors rather than the loop, and clearing drops rows already
            // corrected before the failing one, so a failed run never exposes partial output.
            bool valid = Errors.Count == 0;
            if (!valid)
            {
                Item.ResultData.Clear();
            }

            return valid;
        }

        private bool Evaluate(ResultRow row)
        {
            bool validationSucceeded = ValidateSourceRow(row);
            if (!validationSucceeded)
            {
                return false;
            }

            ResultRow clone = row.Clone(false);
            clone.Value = new ÜberValue
            {
                ResultValueType = ResultValueTypes.Value,
                Unit = row.Value.Unit,
                Value = GetDilutionCorrectedValue(row)
            };

            Item.ResultData.Add(clone);
            return true;
        }

        private double GetDilutionCorrectedValue(ResultRow row)
        {
            if (row.Disabled || row.Saturated)
            {
                return double.NaN;
            }
            if (row.Sample == null)
            {
                return row.Value.Value;
            }
            if (row.Sample.SampleType != SampleType.UNKNOWN)
            {
                return row.Value.Value;
            }

            // Only unknown samples are scaled; for example, a reading of 2.5 with factor 4 becomes
            // 10. Rows with no sample, or with another sample type, keep their value, and disabled
            // or saturated rows give NaN.
            return row.DilutionFactor * row.Value.Value;
        }

        private bool ValidateSourceRow(ResultRow row)
        {
            if (row.Sample == null || row.Sample.SampleType != SampleType.UNKNOWN)
            {
                return true;
            }

            // The NaN test is needed because NaN <= 0 is false, so a NaN factor would pass the
            // first comparison.
            if (row.DilutionFactor <= 0 || double.IsNaN(row.DilutionFactor))
            {
                string sampleName = string.IsNullOrWhiteSpace(row.Sample.Name) ? "N/A" : row.Sample.Name;

                this.AddError(string.Format(Resources.Calculations.DilutionCorrectionInvalidDilutionFactor, sampleName), "Id");
            }

            // Returns false whenever Errors holds anything, so an error recorded earlier also
            // fails this row and makes Calculate stop.
            return Errors.Count == 0;
        }

        private void ResetResultItem()
        {
            Errors.Clear();
            Item.ResultData.Clear();
        }
    }
}
