/*
 * Turns the parent item's result rows into percentages for the configured target sample groups,
 * either as a ratio to a reference value or as inhibition, which is 100 minus that ratio.
 * RetrieveStepParameters copies the step's settings onto properties and marks the output as
 * inhibition data. Calculate validates the input and settings, records a step error and returns
 * false on failure, then runs PerformWithMaximum or PerformWithSample. The reference is either the
 * highest sample average in a group or the average of the B0 sample, taken separately for each
 * wavelength combination. Each output row keeps the source value as ParentValue and gets a new
 * decimal value, NaN where source or reference is unusable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class Normalization : CalculationBase
    {
        #region Properties


        /// <summary>
        /// True yields value / reference × 100; false yields 100 minus that, the inhibition
        /// percentage.
        /// </summary>
        public bool IsRatio { get; set; }

        public List<SampleGroup> TargetGroups { get; set; }

        /// <summary>
        /// Replicate whose sample supplies the reference average when UseMaxValue is false.
        /// </summary>
        public Replicate B0 { get; set; }

        /// <summary>
        /// When true, the reference is the largest sample average within each target group and B0
        /// is not needed.
        /// </summary>
        public bool UseMaxValue { get; set; }

        #endregion Properties

        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);

            // Unset nullable step settings leave the current property value unchanged.
            if (((NormalizationStep)Step).IsRatio != null)
            {
                IsRatio = ((NormalizationStep)Step).IsRatio.Value;
            }
            TargetGroups = ((NormalizationStep)Step).SampleGroups;
            B0 = ((NormalizationStep)Step).B0;
            if (((NormalizationStep)Step).UseMaxValue != null)
            {
                UseMaxValue = ((NormalizationStep)Step).UseMaxValue.Value;
            }
            Item.SetResultDataType(ResultDataType.Inhibition, false);
        }

        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Both lists are reset so results and errors of an earlier run do not carry over.
            Errors.Clear();
            Item.ResultData.Clear();
            // Spectrum and kinetic data are rejected before any rows are produced.
            if (ParentItem.WavelengthInfo.IsSpectrum)
            {
                Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Step, Severity = Severity.Error, Message = Resources.Calculations.SpectralDataNotSupported, Property = string.Empty, StepId = Step.Id });
                return false;
            }
            if (ParentItem.IsKinetic)
            {
                Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Step, Severity = Severity.Error, Message = Resources.Calculations.KineticDataNotSupported, Property = string.Empty, StepId = Step.Id });
                return false;
            }
            if (TargetGroups.Count == 0)
            {
                Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Step, Severity = Severity.Error, Message = Resources.Calculations.NoTargetGroupDefined, Property = string.Empty, StepId = Step.Id });
                return false;
            }
            // B0 is only required by the sample-based path.
            if (!UseMaxValue && B0 == null)
            {
                Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Step, Severity = Severity.Error, Message = Resources.Calculations.NormalizationSampleMissing, Property = nameof(B0), StepId = Step.Id });
                return false;
            }

            bool ok = false;
            if (UseMaxValue)
            {
                ok = PerformWithMaximum();
            }
            else
            {
                ok = PerformWithSample();
            }
            return ok;
        }

        private bool PerformWithMaximum()
        {
            // Rows are keyed by (emission, excitation) only for spectral or multi-wavelength
            // items; otherwise every key is (0, 0) and all rows form one group.
            var rowsByWavelength = ParentItem.ResultData.GroupBy(row => Tuple.Create(ParentItem.IsSpectral || ParentItem.WavelengthInfo.IsMultiWavelength ? row.EmissionWavelength : 0, ParentItem.IsSpectral || ParentItem.WavelengthInfo.IsMultiWavelength ? row.ExcitationWavelength : 0));
            if (rowsByWavelength.Count() == 0 && ParentItem.ResultData.Count > 0)
            {
                Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Step, Severity = Severity.Error, Message = Resources.Calculations.GeneralMissingSourceData, Property = string.Empty, StepId = Step.Id });
                return false;
            }
            foreach (var byWavelength in rowsByWavelength)
            {
                var grouping = byWavelength.ToList().GroupResultRowsBySampleGroup(TargetGroups);
                var filteredRows = new List<ResultRow>();
                foreach (var group in grouping.Keys)
                {
                    filteredRows.AddRange(grouping[group]);
                }
                // A row belonging to several target groups was added once per group, so duplicates
                // are removed to output it only once.
                filteredRows = filteredRows.Distinct().ToList();

                Dictionary<Guid, double> maxAverageByGroupId = new Dictionary<Guid, double>();
                // For each sample, enabled, unsaturated and finite values are averaged, and every
                // target group the sample belongs to keeps the highest such average; samples
                // averaging 40 and 80 give that group a reference of 80.
                foreach (var bySample in filteredRows.GroupBy(r => r.Sample.Id))
                {
                    double sampleAverage = Statistics.Average(bySample.Where(r => !r.Disabled && !r.Saturated && !(double.IsNaN(r.Value.Value) || double.IsInfinity(r.Value.Value))).Select(r => r.Value.Value).ToArray());
                    // The sample's groups are taken from its first row only.
                    foreach (var g in bySample.First().SampleGroups)
                    {
                        if (TargetGroups.Contains(g))
                        {
                            if (maxAverageByGroupId.ContainsKey(g.Id))
                            {
                                var max = maxAverageByGroupId[g.Id];
                                if (sampleAverage > max)
                                {
                                    maxAverageByGroupId[g.Id] = sampleAverage;
                                }
                            }
                            else
                            {
                                maxAverageByGroupId.Add(g.Id, sampleAverage);
                            }
                        }
                    }
                }
                foreach (var fr in filteredRows)
                {
                    // A row in several target groups takes the largest of their references;
                    // starting at negative infinity makes a row with no reference fall into the
                    // skip case.
                    double max = double.NegativeInfinity;
                    foreach (var group in fr.SampleGroups)
                    {
                        if (maxAverageByGroupId.ContainsKey(group.Id))
                        {
                            max = maxAverageByGroupId[group.Id] > max ? maxAverageByGroupId[group.Id] : max;
                        }
                    }

                    var nRow = ResultRow.Construct<ResultRow, NormalizationResultRow>(fr);
                    nRow.ReferenceValue = max;
                    nRow.ParentValue = fr.Value.Value;
                    nRow.Value = new ÜberValue() { ResultValueType = ResultValueTypes.Decimal, Unit = string.Empty };
                    var state = fr.BasicValueCheck();
                    nRow.Saturated = state.HasFlag(ResultRowState.Saturated);
                    nRow.Disabled = state.HasFlag(ResultRowState.Disabled);
                    // Zero, infinite or NaN references and saturated or disabled rows produce NaN.
                    // Example: value 60 with reference 80 gives ratio 75 or inhibition 25.
                    var skip = max == 0 || double.IsInfinity(max) || double.IsNaN(max) || nRow.Saturated || nRow.Disabled;
                    double val;
                    if (state.HasFlag(ResultRowState.Valid) && !skip)
                    {
                        if (IsRatio)
                        {
                            val = (fr.Value.Value / max) * 100.0;
                        }
                        else
                        {
                            val = 100.0 - (fr.Value.Value / max) * 100.0;
                        }
                    }
                    else
                    {
                        val = double.NaN;
                    }

                    nRow.Value.Value = val;
                    Item.ResultData.Add(nRow);
                }
            }
            return true;
        }

        private bool PerformWithSample()
        {
            foreach (var byWavelength in ParentItem.ResultData.GroupBy(row => Tuple.Create(ParentItem.IsSpectral || ParentItem.WavelengthInfo.IsMultiWavelength ? row.EmissionWavelength : 0, ParentItem.IsSpectral || ParentItem.WavelengthInfo.IsMultiWavelength ? row.ExcitationWavelength : 0)))
            {
                // Only the B0 sample's enabled, unsaturated, non-NaN rows in this wavelength group
                // form the reference.
                IEnumerable<ResultRow> valueRows = byWavelength.Where(r => B0 != null && r.Sample == B0.Sample && !r.Disabled && !r.Saturated && !double.IsNaN(r.Value.Value));
                if (valueRows.Count() == 0)
                {
                    Errors.Add(new ValidationError() { Category = ValidationErrorCategory.Step, Severity = Severity.Error, Message = Resources.Calculations.NormalizationMaxError, Property = string.Empty, StepId = Step.Id });
                    // Returning here leaves rows already added for earlier wavelength groups in
                    // Item.ResultData.
                    return false;
                }
                double avg = valueRows.Average(r => r.Value.Value);
                // A zero, infinite or NaN average turns every row of this group into NaN instead
                // of dividing by it. Example: average 50 and value 20 give ratio 40 or inhibition
                // 60.
                var basicBad = avg == 0 || double.IsInfinity(avg) || double.IsNaN(avg);

                // select the result rows of the required sample groups
                var sampleRows = new List<ResultRow>();
                // Target group membership is matched by group Id.
                foreach (var targetGroup in TargetGroups)
                {
                    // add rows of groups
                    sampleRows.AddRange(byWavelength.Where(r => r.SampleGroups.Exists(s => s.Id == targetGroup.Id)));
                }
                // handle replicates (the list rows may greater than 1)
                sampleRows = sampleRows.Distinct().ToList();

                foreach (var fr in sampleRows)
                {
                    var nRow = fr.Clone(false);
                    nRow.ParentValue = fr.Value.Value;
                    nRow.Value = new ÜberValue() { ResultValueType = ResultValueTypes.Decimal, Unit = string.Empty };

                    double val;
                    var state = fr.BasicValueCheck();
                    if (!state.HasFlag(ResultRowState.Valid) || basicBad)
                    {
                        val = double.NaN;
                    }
                    else
                    {
                        if (IsRatio)
                        {
                            val = (fr.Value.Value / avg) * 100.0;
                        }
                        else
                        {
                            val = 100.0 - (fr.Value.Value / avg) * 100.0;
                        }
                    }

                    nRow.Value.Value = val;
                    Item.ResultData.Add(nRow);
                }
            }
            return true;
        }
    }
}
