/*
 * Derives a new result set from one or two earlier calculation results in a result tree: a
 * row-by-row ratio or difference of two sources, or one source multiplied or divided by a constant
 * factor. RetrieveStepParameters must run first. It copies the step settings, finds the source
 * items by step id and sets the output item's wavelength info and data-type flags. Calculate then
 * clears earlier errors and output rows, validates the sources for the chosen operation and fills
 * Item.ResultData. Rows are paired between sources through sorted tuple keys, and any unpaired row
 * discards the whole output. Failures are reported as ValidationError entries in Errors, tagged
 * with the step id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    using Brimerel.MIP.Reader.Calculations.Resources;

    public class BasicCalculation : ReductionBase
    {
        /// <summary>
        /// First operand. It is the calculation item of the tree node whose step id matches the
        /// step's DataSourceA. It stays null when the step names no source or the tree has no
        /// matching node.
        /// </summary>
        public ResultItem DataSourceA { get; set; }
        /// <summary>
        /// Second operand, used only by Ratio and Difference. It is forced to null for the other
        /// calculation types so that a source found earlier is not reused.
        /// </summary>
        public ResultItem DataSourceB { get; set; }

        /// <summary>
        /// Constant used only by Multiplicate and Divide. Divide with a value of 0 is rejected in
        /// ValidateMultiplyOrDivide.
        /// </summary>
        public double Factor { get; set; }

        /// <summary>
        /// Wavelength pair that selects the rows of a multi-wavelength source A for the
        /// non-spectral ratio or difference and for multiply or divide. In a non-spectral
        /// difference it also decides the output wavelength info.
        /// </summary>
        public int ExcitationWavelengthA { get; set; }
        public int EmissionWavelengthA { get; set; }

        /// <summary>
        /// Same selection as the A pair, applied to source B. A difference keeps real wavelength
        /// info only when both pairs match exactly.
        /// </summary>
        public int ExcitationWavelengthB { get; set; }
        public int EmissionWavelengthB { get; set; }

        public override void RetrieveStepParameters(ResultTree tree)
        {
            // The base call runs before anything else because the code below reads Step and Item.
            base.RetrieveStepParameters(tree);
            // The cast throws if the step attached to this calculation is of another type.
            var step = (BasicCalculationStep)Step;
            Factor = step.Factor.Value;
            CalculationType = step.CalculationType;
            ExcitationWavelengthA = step.ExcitationWavelengthA.Value;
            EmissionWavelengthA = step.EmissionWavelengthA.Value;
            ExcitationWavelengthB = step.ExcitationWavelengthB.Value;
            EmissionWavelengthB = step.EmissionWavelengthB.Value;
            // The finder is called for tree nodes and returns the item of the node whose step id
            // equals the configured source id, or null otherwise. It is only passed to
            // TraverseTree when step.DataSourceA is not null.
            Func<ResultTreeNode, ResultItem> findDataSourceA = (node) =>
            {
                if (node.Step != null && node.Step.Id == step.DataSourceA.Id)
                {
                    return node.Calculation.Item;
                }

                return null;
            };
            DataSourceA = step.DataSourceA != null ? tree.TraverseTree(findDataSourceA) : null;
            if (DataSourceA != null)
            {
                // The output inherits the shape of source A (wavelength info and the kinetic,
                // multipoint and polarization flags) before the type-specific overrides below.
                Item.WavelengthInfo = DataSourceA.WavelengthInfo;

                Item.IsKinetic = DataSourceA.IsKinetic;
                Item.IsMultipoint = DataSourceA.IsMultipoint;
                Item.IsPolarization = DataSourceA.IsPolarization;
                Item.ResultDataType = DataSourceA.ResultDataType;
            }

            // Normalized is applied after ResultDataType was copied from A, so this call works on
            // A's flags rather than on a fresh value.
            Item.SetResultDataType(ResultDataType.Normalized, false);

            if (CalculationType == CalculationType.Difference || CalculationType == CalculationType.Ratio)
            {
                // Same lookup as for source A, by the id of step.DataSourceB.
                Func<ResultTreeNode, ResultItem> findDataSourceB = node => (node.Step != null && node.Step.Id == step.DataSourceB.Id) ? node.Calculation.Item : null;
                DataSourceB = step.DataSourceB != null ? tree.TraverseTree(findDataSourceB) : null;

                // Leaves the output with A's wavelength info when either source is missing.
                // Calculate later reports the missing source through ValidateRatioOrDiff.
                if (DataSourceA == null || DataSourceB == null)
                {
                    return;
                }

                // Spectral sources keep A's wavelength info because every wavelength pair is
                // carried into the output.
                if (DataSourceA.IsSpectral == false)
                {
                    if (CalculationType == CalculationType.Difference)
                    {
                        // Example: A at 485/520 and B at 485/520 give WavelengthInfo(485, 520),
                        // while A at 485/520 and B at 530/590 give (0, 0).
                        if (ExcitationWavelengthA != ExcitationWavelengthB || EmissionWavelengthA != EmissionWavelengthB)
                        {
                            Item.WavelengthInfo = new WavelengthInfo(0, 0);
                            // Wir wollen nicht jede Wavelg angezeigt bekommen also Dummy-Werte rein
                        }
                        else
                        {
                            Item.WavelengthInfo = new WavelengthInfo(ExcitationWavelengthA, EmissionWavelengthA);
                        }
                    }
                    else
                    {
                        // A non-spectral ratio always gets (0, 0) wavelength info and is marked
                        // Raw instead of Normalized.
                        Item.WavelengthInfo = new WavelengthInfo(0, 0);
                        Item.SetResultDataType(ResultDataType.Raw, false);
                    }
                }
            }
            else
            {
                // Multiplicate and Divide use only source A.
                DataSourceB = null;
            }
        }

        public override bool Calculate()
        {
            // Errors is cleared on every run, so the Errors.Count() check in ValidateRatioOrDiff
            // sees only this run's findings.
            Errors.Clear();

            // Item's kinetic flag was copied from source A in RetrieveStepParameters, so this
            // rejects kinetic spectral data before any validation by type.
            if (Item.IsKinetic && Item.IsSpectral)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.KineticSpectralDataNotSupported,
                        Property = string.Empty,
                        StepId = Step.Id
                    });

                return false;
            }

            // Output rows are cleared only after the kinetic-spectral check, so a rejection at
            // that check keeps the previous rows.
            Item.ResultData.Clear();

            // Calculation types other than the four handled here fall through and return true with
            // an empty result set. Errors that the Perform methods add do not change the returned
            // value either. They only appear in Errors.
            switch (CalculationType)
            {
                case CalculationType.Ratio:
                case CalculationType.Difference:
                    if (!ValidateRatioOrDiff())
                    {
                        return false;
                    }

                    // ValidateRatioOrDiff has already ensured that both sources agree on
                    // IsSpectral, so checking A alone picks the path for both.
                    if (DataSourceA.IsSpectral)
                    {
                        PerformRatioOrDiffForSpectral();
                    }
                    else
                    {
                        PerformRatioOrDiff();
                    }

                    break;
                case CalculationType.Multiplicate:
                case CalculationType.Divide:
                    if (!ValidateMultiplyOrDivide())
                    {
                        return false;
                    }

                    PerformMultiplyOrDivide();

                    break;
            }

            return true;
        }

        /// <summary>
        /// Pairs each row of A with the row of B that has the same key and writes A/B or A-B into a
        /// clone of A's row. The key includes the point coordinates and the iteration only when
        /// either source is multipoint or kinetic. Otherwise those slots are 0 and rows pair on
        /// sample or well alone.
        /// </summary>
        private void PerformRatioOrDiff()
        {
            IEnumerable<ResultRow> rowsDataSourceA;
            // Only rows at the configured wavelength pair take part for a multi-wavelength source.
            // Single-wavelength sources use all their rows.
            if (DataSourceA.WavelengthInfo.IsMultiWavelength)
            {
                rowsDataSourceA = DataSourceA.ResultData.Where(r => r.ExcitationWavelength == ExcitationWavelengthA && r.EmissionWavelength == EmissionWavelengthA);
            }
            else
            {
                rowsDataSourceA = DataSourceA.ResultData;
            }

            IEnumerable<ResultRow> rowsDataSourceB;
            if (DataSourceB.WavelengthInfo.IsMultiWavelength)
            {
                rowsDataSourceB = DataSourceB.ResultData.Where(r => r.ExcitationWavelength == ExcitationWavelengthB && r.EmissionWavelength == EmissionWavelengthB);
            }
            else
            {
                rowsDataSourceB = DataSourceB.ResultData;
            }

            var isMultiPoint = DataSourceA.IsMultipoint || DataSourceB.IsMultipoint;
            var isKinetic = DataSourceA.IsKinetic || DataSourceB.IsKinetic;

            // SortedDictionary orders its keys element by element through Tuple's comparison, so
            // output rows come out sorted by sample id, plate, well location, point and iteration.
            SortedDictionary<Tuple<Guid, int, int, int, int, int, int>, ResultRow> rowsDataSourceADictionary = null;
            SortedDictionary<Tuple<Guid, int, int, int, int, int, int>, ResultRow> rowsDataSourceBDictionary = null;

            var invalidSourceData = false;

            // Per-well data is keyed by sample id, with -1 in both well-location slots. Rows
            // without a sample are dropped, and rows of A and B pair by sample and plate, not by
            // position. Example: sample S on plate 1, not multipoint, iteration 5 in kinetic data,
            // gives key (S, 1, -1, -1, 0, 0, 5).
            if (DataSourceA.ResultDataType.HasFlag(ResultDataType.Well))
            {
                if (DataSourceB.ResultDataType.HasFlag(ResultDataType.Well))
                {
                    rowsDataSourceADictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int>, ResultRow>(rowsDataSourceA.Where(r => r.Sample != null).ToDictionary(
                        r => Tuple.Create(r.Sample.Id, r.Plate.PlateNumber, -1, -1, isMultiPoint ? r.WellPointX : 0, isMultiPoint ? r.WellPointY : 0, isKinetic ? r.Iteration : 0),
                        r => r));

                    rowsDataSourceBDictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int>, ResultRow>(rowsDataSourceB.Where(r => r.Sample != null).ToDictionary(
                        r => Tuple.Create(r.Sample.Id, r.Plate.PlateNumber, -1, -1, isMultiPoint ? r.WellPointX : 0, isMultiPoint ? r.WellPointY : 0, isKinetic ? r.Iteration : 0),
                        r => r));
                }
                else
                {
                    // Mixing per-well data in A with data of another kind in B cannot be paired,
                    // so the run ends with the invalid-source error.
                    invalidSourceData = true;
                }
            }
            else
            {
                // Location keys use Guid.Empty plus the well coordinates. ToDictionary throws on a
                // duplicate key, and a null Well or Plate throws on access. Either failure is
                // caught and reported as invalid source data.
                try
                {
                    rowsDataSourceADictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int>, ResultRow>(rowsDataSourceA.ToDictionary(
                        r => Tuple.Create(Guid.Empty, r.Plate.PlateNumber, r.Well.WellLocationX, r.Well.WellLocationY, isMultiPoint ? r.WellPointX : 0, isMultiPoint ? r.WellPointY : 0, isKinetic ? r.Iteration : 0),
                        r => r));

                    rowsDataSourceBDictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int>, ResultRow>(rowsDataSourceB.ToDictionary(
                        r => Tuple.Create(Guid.Empty, r.Plate.PlateNumber, r.Well.WellLocationX, r.Well.WellLocationY, isMultiPoint ? r.WellPointX : 0, isMultiPoint ? r.WellPointY : 0, isKinetic ? r.Iteration : 0),
                        r => r));
                }
                catch (Exception)
                {
                    invalidSourceData = true;
                }
            }

            if (!invalidSourceData)
            {
                // Iteration follows the sort order of A's keys. Rows of B without a partner in A
                // are ignored.
                foreach (var kvpA in rowsDataSourceADictionary)
                {
                    var ra = kvpA.Value;
                    // TryGetValue leaves rb null on a miss. The first row of A without a partner
                    // stops the loop, and the rows already added are cleared further below.
                    rowsDataSourceBDictionary.TryGetValue(kvpA.Key, out var rb);
                    if(rb == null)
                    {
                        invalidSourceData = true;
                        break;
                    }

                    var row = ra.Clone(true);
                    if(CalculationType == CalculationType.Difference)
                    {
                        // For a difference, A's wavelengths are written to the output only when
                        // both rows share them.
                        if(ra.ExcitationWavelength == rb.ExcitationWavelength && ra.EmissionWavelength == rb.EmissionWavelength)
                        {
                            row.EmissionWavelength = ra.EmissionWavelength;
                            row.ExcitationWavelength = ra.ExcitationWavelength;
                        }
                    }
                    
                    // The value starts as NaN of type Normal. It stays NaN when the pair is not
                    // valid or when a ratio divides by zero.
                    row.Value = new ÜberValue { Value = double.NaN, ResultValueType = ResultValueTypes.Normal };
                    // The combined state of the pair sets the saturated and disabled flags whether
                    // or not a value is computed.
                    var state = ra.BasicValueCheck(rb);
                    row.Saturated = state.HasFlag(ResultRowState.Saturated);
                    row.Disabled = state.HasFlag(ResultRowState.Disabled);
                    if(CalculationType == CalculationType.Ratio)
                    {
                        // Example: A = 1200 and B = 400 give 3 with type Ratio and no unit. B = 0
                        // leaves NaN of type Normal.
                        if(rb.Value.Value != 0)
                        {
                            row.Value.Value = state.HasFlag(ResultRowState.Valid) ? ra.Value.Value / rb.Value.Value : double.NaN;
                            row.Value.ResultValueType = ResultValueTypes.Ratio;
                            row.Value.Unit = string.Empty;
                        }
                    }
                    else
                    {
                        // Example: 1200 - 400 = 800, with A's unit kept. An invalid pair yields
                        // NaN.
                        row.Value.Value = state.HasFlag(ResultRowState.Valid) ? ra.Value.Value - rb.Value.Value : double.NaN;
                        row.Value.Unit = ra.Value.Unit;
                    }

                    Item.ResultData.Add(row);
                }
            }

            // One error, attached to DataSourceA, stands for every pairing failure. The output is
            // emptied so that no partial result remains.
            if (invalidSourceData)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.GeneralInvalidSourceData,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });

                Item.ResultData.Clear();
            }
        }

        /// <summary>
        /// Spectral variant of the pairing. There is no filtering by the configured wavelength
        /// pairs. Every row keeps its point, iteration and its own excitation and emission pair in
        /// the key, so each wavelength pair of A is matched with the same pair in B.
        /// </summary>
        private void PerformRatioOrDiffForSpectral()
        {
            // The eighth component of an eight-element Tuple must itself be a tuple, so the
            // wavelength pair is nested there as Tuple<int, int>.
            SortedDictionary<Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>, ResultRow> rowsDataSourceADictionary = null;
            SortedDictionary<Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>, ResultRow> rowsDataSourceBDictionary = null;

            var invalidSourceData = false;

            if (DataSourceA.ResultDataType.HasFlag(ResultDataType.Well))
            {
                if (DataSourceB.ResultDataType.HasFlag(ResultDataType.Well))
                {
                    // Per-well data is keyed by sample id with -1 location slots, as in the
                    // non-spectral path. Rows without a sample are dropped.
                    rowsDataSourceADictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>, ResultRow>(DataSourceA.ResultData.Where(r => r.Sample != null).ToDictionary(
                        r => new Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>(r.Sample.Id, r.Plate.PlateNumber, -1, -1, r.WellPointX, r.WellPointY, r.Iteration, Tuple.Create(r.ExcitationWavelength, r.EmissionWavelength)),
                        r => r));

                    rowsDataSourceBDictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>, ResultRow>(DataSourceB.ResultData.Where(r => r.Sample != null).ToDictionary(
                        r => new Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>(r.Sample.Id, r.Plate.PlateNumber, -1, -1, r.WellPointX, r.WellPointY, r.Iteration, Tuple.Create(r.ExcitationWavelength, r.EmissionWavelength)),
                        r => r));
                }
                else
                {
                    invalidSourceData = true;
                }
            }
            else
            {
                // Location keys can throw on a duplicate key or a missing Well or Plate. Both
                // cases are reported as invalid source data.
                try
                {
                    rowsDataSourceADictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>, ResultRow>(DataSourceA.ResultData.ToDictionary(
                        r => new Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>(Guid.Empty, r.Plate.PlateNumber, r.Well.WellLocationX, r.Well.WellLocationY, r.WellPointX, r.WellPointY, r.Iteration, Tuple.Create(r.ExcitationWavelength, r.EmissionWavelength)),
                        r => r));

                    rowsDataSourceBDictionary = new SortedDictionary<Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>, ResultRow>(DataSourceB.ResultData.ToDictionary(
                        r => new Tuple<Guid, int, int, int, int, int, int, Tuple<int, int>>(Guid.Empty, r.Plate.PlateNumber, r.Well.WellLocationX, r.Well.WellLocationY, r.WellPointX, r.WellPointY, r.Iteration, Tuple.Create(r.ExcitationWavelength, r.EmissionWavelength)),
                        r => r));
                }
                catch (Exception)
                {
                    invalidSourceData = true;
                }
            }

            if (!invalidSourceData)
            {
                foreach (var kvpA in rowsDataSourceADictionary)
                {
                    var ra = kvpA.Value;
                    // A row of A whose exact key, including its wavelength pair, is absent from B
                    // aborts the whole run.
                    rowsDataSourceBDictionary.TryGetValue(kvpA.Key, out var rb);
                    if (rb == null)
                    {
                        invalidSourceData = true;
                        break;
                    }

                    var row = ra.Clone(true);
                    row.ExcitationWavelength = ra.ExcitationWavelength;
                    row.EmissionWavelength = ra.EmissionWavelength;
                    row.Value = new ÜberValue { Value = double.NaN, ResultValueType = ResultValueTypes.Normal };
                    var state = ra.BasicValueCheck(rb);
                    row.Saturated = state.HasFlag(ResultRowState.Saturated);
                    row.Disabled = state.HasFlag(ResultRowState.Disabled);
                    // Unlike the non-spectral path, invalid pairs skip the arithmetic entirely and
                    // keep the NaN of type Normal.
                    if (state.HasFlag(ResultRowState.Valid))
                    {
                        if(CalculationType == CalculationType.Ratio)
                        {
                            // A zero denominator leaves NaN for that wavelength instead of
                            // producing an infinity.
                            if (rb.Value.Value != 0)
                            {
                                row.Value.Value = ra.Value.Value / rb.Value.Value;
                                row.Value.ResultValueType = ResultValueTypes.Ratio;
                                row.Value.Unit = string.Empty;
                            }
                        }
                        else
                        {
                            row.Value.Value = ra.Value.Value - rb.Value.Value;
                            row.Value.Unit = ra.Value.Unit;
                        }
                    }

                    Item.ResultData.Add(row);
                }
            }

            // Clears any rows added before the first unpaired key, so the output is either
            // complete or empty.
            if (invalidSourceData)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.GeneralInvalidSourceData,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });

                Item.ResultData.Clear();
            }
        }

        /// <summary>
        /// Scales every selected row of A by Factor. Example with Factor 2.5: a value of 10 becomes
        /// 25 for Multiplicate and 4 for Divide, and the unit of A is kept.
        /// </summary>
        private void PerformMultiplyOrDivide()
        {
            IEnumerable<ResultRow> rowsDataSourceA;
            // For a multi-wavelength source, only rows with a sample at the configured A pair are
            // kept. ToList fixes that selection before the loop.
            if (DataSourceA.IsMultiWavelength)
            {
                rowsDataSourceA = DataSourceA.ResultData.Where(r => r.Sample != null && r.ExcitationWavelength == ExcitationWavelengthA && r.EmissionWavelength == EmissionWavelengthA).ToList();
            }
            else
            {
                rowsDataSourceA = DataSourceA.ResultData;
            }

            foreach (var ra in rowsDataSourceA)
            {
                var row = ra.Clone(false);

                row.Value = new ÜberValue { Value = double.NaN, ResultValueType = ResultValueTypes.Normal, Unit = ra.Value.Unit };

                // The one-argument check judges the single source row. Rows that fail keep NaN but
                // are still added.
                var state = ra.BasicValueCheck();

                if (state.HasFlag(ResultRowState.Valid))
                {
                    row.Value.Value = CalculationType == CalculationType.Multiplicate ? ra.Value.Value * Factor : ra.Value.Value / Factor;
                }

                Item.ResultData.Add(row);
            }
        }

        /// <summary>
        /// Checks the single source of Multiplicate and Divide, stopping at the first failure: a
        /// missing source A, kinetic spectral data, and a zero Factor for Divide.
        /// </summary>
        private bool ValidateMultiplyOrDivide()
        {
            if (DataSourceA == null)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.GeneralMissingSourceData,
                        Property = DataSourceA == null ? "DataSourceA" : "WavelengthA",
                        StepId = Step.Id
                    });

                return false;
            }

            if (DataSourceA.IsSpectral && DataSourceA.IsKinetic)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.KineticSpectralDataNotSupported,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });

                return false;
            }

            // Double division by zero does not throw; it would yield infinities or NaN, so a zero
            // Factor is refused here instead.
            if (CalculationType == CalculationType.Divide && Factor == 0)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.DivisionByZero,
                    Property = "Factor",
                    StepId = Step.Id
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the pair for Ratio and Difference. Missing sources and the kinetic and spectral
        /// mismatches return at once. Multipoint and polarization mismatches only add errors and
        /// let the later checks run. The final Errors.Count() test still turns any of those errors
        /// into false.
        /// </summary>
        private bool ValidateRatioOrDiff()
        {
            var error = false;
            if (DataSourceA == null)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.GeneralMissingSourceData,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });

                error = true;
            }

            if (DataSourceB == null)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.GeneralMissingSourceData,
                        Property = "DataSourceB",
                        StepId = Step.Id
                    });

                error = true;
            }

            if (error)
            {
                return false;
            }

            // Each mismatch is reported twice, once for each source property, so that both inputs
            // are flagged.
            if (DataSourceA.IsKinetic != DataSourceB.IsKinetic)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceB",
                        StepId = Step.Id
                    });
                return false;
            }

            if (DataSourceA.IsSpectral != DataSourceB.IsSpectral)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceB",
                        StepId = Step.Id
                    });
                return false;
            }

            // The spectral mismatch was excluded above, so A and B are both spectral here or both
            // not. Each kinetic spectral source still gets its own error before the method
            // returns.
            if (DataSourceA.IsSpectral && DataSourceA.IsKinetic)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.KineticSpectralDataNotSupported,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });
                error = true;
            }

            if (DataSourceB.IsSpectral && DataSourceB.IsKinetic)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.KineticSpectralDataNotSupported,
                        Property = "DataSourceB",
                        StepId = Step.Id
                    });
                error = true;
            }

            if (error)
            {
                return false;
            }
            
            if (DataSourceA.IsMultipoint != DataSourceB.IsMultipoint)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceB",
                        StepId = Step.Id
                    });
            }

            if (DataSourceA.IsPolarization != DataSourceB.IsPolarization)
            {
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceA",
                        StepId = Step.Id
                    });
                Errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.MissingData,
                        Severity = Severity.Error,
                        Message = Calculations.BasicCalcMeasurementTypeMismatch,
                        Property = "DataSourceB",
                        StepId = Step.Id
                    });
            }

            // Spectral ranges are compared before the row counts below. A failure there returns
            // without the count check.
            if (DataSourceA.IsSpectral && DataSourceB.IsSpectral)
            {
                if (!ValidateRatioOrDiffSpectral())
                {
                    return false;
                }
            }

            // The same wavelength filter as in PerformRatioOrDiff, so the counts compared below
            // are those of the rows that will be paired.
            IEnumerable<ResultRow> rowsDataSourceA;
            if (DataSourceA.WavelengthInfo.IsMultiWavelength)
            {
                rowsDataSourceA = DataSourceA.ResultData.Where(r => r.ExcitationWavelength == ExcitationWavelengthA && r.EmissionWavelength == EmissionWavelengthA);
            }
            else
            {
                rowsDataSourceA = DataSourceA.ResultData;
            }

            IEnumerable<ResultRow> rowsDataSourceB;
            if (DataSourceB.WavelengthInfo.IsMultiWavelength)
            {
                rowsDataSourceB = DataSourceB.ResultData.Where(r => r.ExcitationWavelength == ExcitationWavelengthB && r.EmissionWavelength == EmissionWavelengthB);
            }
            else
            {
                rowsDataSourceB = DataSourceB.ResultData;
            }

            // Example: 96 selected rows in A and 48 in B fail here. Equal counts do not guarantee
            // matching keys, which PerformRatioOrDiff checks while pairing.
            if (rowsDataSourceA.Count() != rowsDataSourceB.Count())
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcNumberOfResultsNotMatching,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcNumberOfResultsNotMatching,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            // Only reached after the early returns. Any error added along the way, including a
            // multipoint or polarization mismatch, makes the result false.
            if(Errors.Count() == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires both spectral sources to span the same excitation range and the same emission
        /// range, with equal row counts. Example: A and B both covering excitation 300 to 400 in
        /// 101 rows pass, while a B ending at 410 fails with the end-wavelength error.
        /// </summary>
        private bool ValidateRatioOrDiffSpectral()
        {
            var sortedA = DataSourceA.ResultData.OrderBy(r => r.ExcitationWavelength);
            var sortedB = DataSourceB.ResultData.OrderBy(r => r.ExcitationWavelength);
            // An empty source passes this check because there is no first or last row to compare.
            if (sortedA.Count() == 0 || sortedB.Count() == 0)
            {
                return true;
            }

            if (sortedA.First().ExcitationWavelength != sortedB.First().ExcitationWavelength)
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcStartWavelengthMismatch,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcStartWavelengthMismatch,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            if (sortedA.Last().ExcitationWavelength != sortedB.Last().ExcitationWavelength)
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcEndWavelengthMismatch,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcEndWavelengthMismatch,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            // Both orderings cover every row, so this row-count check gives the same result as the
            // one after the emission sort.
            if (sortedA.Count() != sortedB.Count())
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcNumberOfResultsNotMatching,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcNumberOfResultsNotMatching,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            // The sequences are re-sorted by emission so that First and Last give the lowest and
            // highest emission wavelength of each source.
            sortedA = DataSourceA.ResultData.OrderBy(r => r.EmissionWavelength);
            sortedB = DataSourceB.ResultData.OrderBy(r => r.EmissionWavelength);

            if (sortedA.First().EmissionWavelength != sortedB.First().EmissionWavelength)
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcStartWavelengthMismatch,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });

                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcStartWavelengthMismatch,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            if (sortedA.Last().EmissionWavelength != sortedB.Last().EmissionWavelength)
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcEndWavelengthMismatch,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcEndWavelengthMismatch,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            if (sortedA.Count() != sortedB.Count())
            {
                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcNumberOfResultsNotMatching,
                    Property = "DataSourceA",
                    StepId = Step.Id
                });

                Errors.Add(new ValidationError {
                    Category = ValidationErrorCategory.MissingData,
                    Severity = Severity.Error,
                    Message = Calculations.BasicCalcNumberOfResultsNotMatching,
                    Property = "DataSourceB",
                    StepId = Step.Id
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the parameterless Calculate is used for this step. This overload always throws
        /// NotSupportedException.
        /// </summary>
        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            throw new NotSupportedException();
        }
    }
}
