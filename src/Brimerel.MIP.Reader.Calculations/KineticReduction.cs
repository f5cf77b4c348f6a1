/*
 * Turns each well's or sample's series of timed readings into kinetic results: a chosen reading or
 * range, a maximum, a baseline-subtracted series, an average, a trapezoid integral, an average or
 * maximum slope, or the time until a threshold change. RetrieveStepParameters copies the settings
 * from the step into properties. Calculate checks those settings, splits the rows by wavelength
 * pair and then by well or sample, and passes each series to PerformKineticCalculation. That
 * method orders the series by iteration, filters the usable readings and dispatches on
 * CalculationType. Each Perform helper writes its own rows straight into Item.ResultData, which
 * Calculate clears first, and problems go into Errors as warnings. UpdateIsKinetic sets
 * Item.IsKinetic from the finished rows.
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
    /// <summary>
    /// The step settings are held as properties that keep their earlier values when the step leaves
    /// a setting unset, so RetrieveStepParameters has to run before Calculate for the step's values
    /// to apply.
    /// </summary>
    public class KineticReduction : ReductionBase
    {
        public ReactionType ReactionType { get; set; }
        public KineticRateUnit RateUnit { get; set; }
        public KineticChangeType KineticChangeType { get; set; }

        /// <summary>
        /// Inclusive iteration bounds of the readings that are used; Calculate rejects a
        /// ReadingsBegin greater than ReadingsEnd.
        /// </summary>
        public int ReadingsBegin { get; set; }
        public int ReadingsEnd { get; set; }

        /// <summary>
        /// With NumberOfReadings this picks the baseline readings: the first NumberOfReadings of
        /// the series when true, the last ones when false (see SolveBaseValue).
        /// </summary>
        public bool FromBeginning { get; set; }
        public int Reading { get; set; }

        public int NumberOfReadings { get; set; }
        /// <summary>
        /// RetrieveStepParameters sets this to true whenever the step is a KineticReductionStep;
        /// when false, time-to-change writes the crossing reading's value instead of an
        /// interpolated time.
        /// </summary>
        public bool InterpolateTime { get; set; }

        public bool UseZeroBase { get; set; }
        /// <summary>
        /// Number of consecutive readings in each slope window of FindRate, and the number of
        /// readings that must stay past the threshold in time-to-change, which accepts only 2 to
        /// 100.
        /// </summary>
        public int KineticWindow { get; set; }
        /// <summary>
        /// Threshold change for time-to-change: its sign sets the direction, it is a percentage of
        /// the baseline for RelativeChange, and zero is rejected.
        /// </summary>
        public double ChangeValue { get; set; }

        public override void RetrieveStepParameters(ResultTree tree)
        {
            // The base call runs first; if Step is not a KineticReductionStep the method stops
            // after it, and every kinetic property keeps its current value.
            base.RetrieveStepParameters(tree);

            KineticReductionStep kineticReductionParams = Step as KineticReductionStep;

            if (kineticReductionParams == null)
            {
                return;
            }

            // Each nullable step value overwrites its property only when it is set, so an unset
            // value leaves the earlier one in place.
            if (kineticReductionParams.ReactionType.HasValue)
            {
                ReactionType = kineticReductionParams.ReactionType.Value;
            }
            if (kineticReductionParams.RateUnit.HasValue)
            {
                RateUnit = kineticReductionParams.RateUnit.Value;
            }

            if (kineticReductionParams.ReadingsBegin.HasValue)
            {
                ReadingsBegin = kineticReductionParams.ReadingsBegin.Value;
            }

            if (kineticReductionParams.ReadingsEnd.HasValue)
            {
                ReadingsEnd = kineticReductionParams.ReadingsEnd.Value;
            }

            if (kineticReductionParams.KineticChangeType.HasValue)
            {
                KineticChangeType = kineticReductionParams.KineticChangeType.Value;
            }
            if (kineticReductionParams.KineticWindow.HasValue)
            {
                KineticWindow = kineticReductionParams.KineticWindow.Value;
            }

            if (kineticReductionParams.FromBeginning.HasValue)
            {
                FromBeginning = kineticReductionParams.FromBeginning.Value;
            }
            if (kineticReductionParams.Reading.HasValue)
            {
                Reading = kineticReductionParams.Reading.Value;
            }

            if (kineticReductionParams.NumberOfReadings.HasValue)
            {
                NumberOfReadings = kineticReductionParams.NumberOfReadings.Value;
            }

            if (kineticReductionParams.UseZeroBase.HasValue)
            {
                UseZeroBase = kineticReductionParams.UseZeroBase.Value;
            }
            // InterpolateTime has no step value and is forced to true on every call that gets this
            // far.
            InterpolateTime = true;

            if (kineticReductionParams.ChangeValue.HasValue)
            {
                ChangeValue = kineticReductionParams.ChangeValue.Value;
            }
        }

        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Both lists are reset so a repeated call starts empty; every series below adds into
            // this same Item.ResultData.
            Errors.Clear();
            Item.ResultData.Clear();

            // A Reading beyond the highest iteration only adds a warning, and the calculation
            // still goes on.
            if (rows.Count() != 0 && CalculationType == CalculationType.KineticSelectReading)
            {
                if (rows.Max(r => r.Iteration) < Reading)
                {
                    Errors.Add(new ValidationError
                    {
                        Category = ValidationErrorCategory.Calculations,
                        Severity = Severity.Warning,
                        Message = Resources.Calculations.KineticReadingImpossible,
                        Property = "Reading",
                        StepId = Step.Id
                    });
                }
            }

            // Negative measurement times also only warn and do not stop the run.
            if (rows.Any(r => r.MeasurementTime < 0))
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticNegativeTime,
                    Property = "Reading",
                    StepId = Step.Id
                });
            }

            // From here on, each failed check adds a warning and returns false before any result
            // row is written.
            if (ReadingsBegin > ReadingsEnd)
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticReadingsImpossible,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            // Spectral data is refused in every case; kinetic spectral items get their own
            // message.
            if (Item.IsKinetic && Item.IsSpectral)
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticSpectralDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }
            else if (Item.IsSpectral)
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.SpectralDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            if (CalculationType == CalculationType.KineticTimeToChange && !UseZeroBase)
            {
                // With a real baseline the baseline count must fit in the range; for example
                // ReadingsBegin 1 and ReadingsEnd 10 allow at most 10 baseline readings.
                if (NumberOfReadings > ReadingsEnd - ReadingsBegin + 1)
                {
                    Errors.Add(new ValidationError()
                    {
                        Category = ValidationErrorCategory.Calculations,
                        Severity = Severity.Warning,
                        Message = Resources.Calculations.KineticBaselinePointsTooHigh,
                        Property = string.Empty,
                        StepId = Step.Id
                    });
                    return false;
                }
            }

            // Rows are split by their emission and excitation wavelength pair so that each pair is
            // reduced as its own set of series.
            var GroupedResults = rows.GroupBy(row => new
            {
                EmissionWavelength = row.EmissionWavelength,
                ExcitationWavelength = row.ExcitationWavelength
            });
        
            // EARLY EXIT CASE #1 - at least one of the groups has failed the PerformKineticCalculation    
            foreach (var group in GroupedResults)
            {
                IEnumerable<IGrouping<Guid, ResultRow>> rowPerWell;

                // Series are keyed by sample id when the parent data is per sample, or is summary
                // data with no well at all; otherwise they are keyed by well id, so every row on
                // that path needs a Well.
                if (ParentItem.ResultDataType.HasFlag(ResultDataType.PerSample) || 
                    (ParentItem.ResultDataType.HasFlag(ResultDataType.Summary) && group.All(r => r.Well == null)))
                {
                    rowPerWell = group.GroupBy(r => r.Sample.Id);
                }
                else
                {
                    rowPerWell = group.GroupBy(r => r.Well.Id);
                }

                // Every series of the group runs before the check. Rows from series that succeeded
                // stay in Item.ResultData even when another series fails.
                List<bool> calculationResults = new List<bool>();
                foreach (var wellRows in rowPerWell)
                {
                    calculationResults.Add( PerformKineticCalculation(wellRows));
                }

                if (calculationResults.Any(c => c == false))
                {
                    // IsKinetic is refreshed on the failure path too, from the rows written so
                    // far.
                    UpdateIsKinetic();
                    return false;
                }
            }
            UpdateIsKinetic();
            return true;
        }

        private bool PerformKineticCalculation(IEnumerable<ResultRow> rows)
        {
            // Ordering by iteration makes the first row the earliest reading and gives the order
            // that the index-based helpers (baseline, window, trapezoid) rely on.
            rows = rows.OrderBy(r => r.Iteration);

            //reults for calculation adding ParentValue and Value, Unit    

            ResultRow baseRow = rows.FirstOrDefault();
            // An empty series returns false, which makes Calculate fail.
            if (baseRow == null)
            {
                return false;
            }

            // This template row starts from the earliest reading. Helpers that report one value
            // fill it in; the others replace it with rows built from single readings.
            KineticReductionResultRow newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(baseRow);
            // The summary row counts as disabled only when every reading is disabled.
            newRow.Disabled = rows.All(r => r.Disabled);
            newRow.ParentValue = baseRow.Value.Value;
            newRow.Value = new ÜberValue { ResultValueType = ResultValueTypes.Ratio, Unit = baseRow.Value.Unit };

            // We only measure in under saturation and enabled range
            var filteredOkRows = rows
                .Where(r => r.Saturated == false && r.Disabled == false && !(double.IsNaN(r.Value.Value)))
                .Where(r => (r.Iteration >= ReadingsBegin) && (r.Iteration <= ReadingsEnd));

            // Turned into a list once for the average; the filtered rows stay a lazy query that
            // each helper evaluates again.
            List<double> values = filteredOkRows.Select(r => r.Value.Value).ToList();

            //EARLY EXIT CASE #2 - if CalculationType is unknown
            switch(CalculationType)
            {
                // Single-reading selection searches all readings of the series, not only the
                // range.
                case CalculationType.KineticRead:
                    PerformSelectReading(rows, ref newRow);
                    break;
                // The range and baseline-subtraction modes keep disabled and saturated readings
                // inside the range, and their helpers turn those readings into NaN values.
                case CalculationType.KineticReadRange:
                    rows = rows.Where(r => (r.Iteration >= ReadingsBegin) && (r.Iteration <= ReadingsEnd));
                    PerformSelectReadingRange(rows, ref newRow);
                    break;
                case CalculationType.KineticMax:
                    PerformMaxOfWell(filteredOkRows, ref newRow);
                    break;
                case CalculationType.KineticBaseSubtract:
                    rows = rows.Where(r => (r.Iteration >= ReadingsBegin) && (r.Iteration <= ReadingsEnd));
                    PerformBaselineSubtraction(rows, ref newRow);
                    break;
                case CalculationType.KineticAvg:
                    PerformAverage(values, ref newRow);
                    break;
                case CalculationType.KineticIntegral:
                    PerformIntegral(filteredOkRows, ref newRow);
                    break;
                case CalculationType.KineticAvgRate:
                    PerformAverageRate(filteredOkRows, ref newRow);
                    break;
                case CalculationType.KineticMaxRate:
                    PerformMaxRate(rows, ref newRow, filteredOkRows);
                    break;
                case CalculationType.KineticTimeToChange:
                    // Only time-to-change can fail here, and its false return travels up through
                    // Calculate.
                    if (!PerformTimeToChange(filteredOkRows, ref newRow))
                    {
                        return false;
                    }
                    break;
                default:
                    // An unknown CalculationType throws instead of returning false, so Calculate
                    // stops without updating IsKinetic.
                    throw new ApplicationException(string.Format(Resources.Calculations.CalculationTypeNotSupported, CalculationType.ToString()));
            }

            return (true);
        }

        private void PerformBaselineSubtraction(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {
            Item.SetResultDataType(ResultDataType.Summary, false);

            // A positive baseline takes readings from the start of the range and a negative one
            // from its end; for example NumberOfReadings 2 with FromBeginning false averages the
            // last two readings.
            int baseline=NumberOfReadings;
            if (FromBeginning == false)
            {
                baseline *= -1;
            }

            // The baseline average covers only the range rows, and CalculateAvgValues skips
            // unusable readings among them.
            double baseValue = SolveBaseValue(rows, baseline);
            // Each reading in the range gets its own output row, so this mode yields a series and
            // not one value; with readings 10, 12, 14, 16 and the first two as baseline (11) the
            // values are -1, 1, 3, 5.
            foreach (var row in rows)
            {
                newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(row);
                newRow.ParentValue = row.Value.Value;
                newRow.Value = new ÜberValue { Value = double.NaN, Unit = row.Value.Unit, ResultValueType = row.Value.ResultValueType };

                // BasicValueCheck decides for each reading: the saturated and disabled flags are
                // copied, and only a calculable reading gets a number while the others keep NaN.
                ResultRowState resultRowState = row.BasicValueCheck();

                newRow.Saturated = resultRowState.HasFlag(ResultRowState.Saturated);
                newRow.Disabled = resultRowState.HasFlag(ResultRowState.Disabled);

                if (resultRowState.HasFlag(ResultRowState.Calculateable))
                {
                    newRow.Value.Value = newRow.ParentValue - baseValue;
                }
                Item.ResultData.Add(newRow);
            }
        }

        /// <summary>
        /// Reports the mean of the filtered values as the result and also stores the standard
        /// deviation in SD and the Statistics.RSD value in CV.
        /// </summary>
        private void PerformAverage(List<double> values, ref KineticReductionResultRow newRow)
        {
            Item.SetResultDataType(ResultDataType.Summary, false);

            newRow.AVG = Statistics.Average(values.ToArray());
            newRow.CV = Statistics.RSD(values);
            newRow.SD = Statistics.StandardDeviation(values);

            // Adding ParentValue + Value to khe newtRow
            newRow.ParentValue = double.NaN;
            // ParentValue is NaN because no single reading is the source; the average becomes the
            // reported value.
            newRow.Value.Value = newRow.AVG;
            newRow.Saturated = false;

            //Adding newRow to the Item.ResultData
            Item.ResultData.Add(newRow);
        }

        private void PerformIntegral(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {
            Item.SetResultDataType(ResultDataType.Summary, false);

            int rowCount = rows.Count();
            // With fewer than two usable readings there is no interval to integrate, but a NaN row
            // is still written.
            if (rowCount < 2)
            {
                newRow.Value.Value = double.NaN;
                newRow.Saturated = false;
                Item.ResultData.Add(newRow);
                return;
            }

            // performing integration of curves
            double currentTime = 0;
            double lastTime = 0;
            double currentValue = 0;
            double lastValue = 0;
            double areaSum = 0;

            var valuesRows = rows.ToList();
            lastTime = valuesRows[0].MeasurementTime;
            lastValue = valuesRows[0].Value.Value;

            // Trapezoid rule over consecutive readings: each step adds the interval length times
            // the mean of its two end values. A reading with a NaN time or value is skipped, and
            // the next trapezoid starts from the last valid point.
            for (int i = 1; i < rowCount; i++)
            {
                ResultRow row = valuesRows[i];
                currentTime = row.MeasurementTime;
                currentValue = row.Value.Value;
                if (!double.IsNaN(row.Value.Value) && !double.IsNaN(row.MeasurementTime))
                {
                    areaSum += (currentTime - lastTime) *
                            ((currentValue + lastValue) / 2);

                    lastTime = currentTime;
                    lastValue = currentValue;
                }
            }
            // The summed area is divided by 100; for times 0, 100, 200 and values 2, 4, 6 the area
            // is 300 + 500 = 800, which gives 8.
            newRow.Value.Value = areaSum / 100;
            newRow.Saturated = false;
            Item.ResultData.Add(newRow);
        }

        /// <summary>
        /// Writes one row for the reading whose iteration equals Reading, or nothing when no
        /// reading matches; SingleOrDefault throws if the series holds two readings with that
        /// iteration.
        /// </summary>
        private void PerformSelectReading(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {
            Item.SetResultDataType(ResultDataType.PerMeas, false);

            ResultRow row = rows.Where(r => (r.Iteration == Reading)).SingleOrDefault();

            if (row != null)
            {
                newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(row);
                // A disabled or saturated reading still gets a row, but its value is NaN.
                newRow.Value = new ÜberValue {
                    Value = (row.Disabled || row.Saturated) ? double.NaN : row.Value.Value,
                    Unit = row.Value.Unit,
                    ResultValueType = row.Value.ResultValueType
                };

                Item.ResultData.Add(newRow);
            }
        }

        /// <summary>
        /// Writes one row for each reading in the range, with NaN for disabled or saturated
        /// readings.
        /// </summary>
        private void PerformSelectReadingRange(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {
            Item.SetResultDataType(ResultDataType.PerMeas, false);

            foreach (ResultRow r in rows)
            {
                newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(r);

                newRow.Value = new ÜberValue
                {
                    Value = (r.Disabled || r.Saturated) ? double.NaN : r.Value.Value,
                    Unit = r.Value.Unit,
                    ResultValueType = r.Value.ResultValueType
                };

                Item.ResultData.Add(newRow);
            }
        }

        private void PerformAverageRate(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {

            Item.SetResultDataType(ResultDataType.PerWell, false);

            // SolveKParam fits a least-squares slope over all filtered readings, which is then
            // scaled by 100 and by 60 or 3600 for per-minute or per-hour units; a slope of 0.01
            // becomes 1 per second or 60 per minute.
            double kParam = SolveKParam(rows);
            kParam *= 100;

            if (RateUnit == KineticRateUnit.PerMinute)
            {
                kParam *= 60;
            }
            else if (RateUnit == KineticRateUnit.PerHour)
            {
                kParam *= 3600;
            }
            // The rate has no unit and is not flagged as saturated.
            newRow.Value = new ÜberValue { Value = kParam, Unit = string.Empty, ResultValueType = ResultValueTypes.Rate };
            newRow.Saturated = false;
            Item.ResultData.Add(newRow);
        }

        private void PerformMaxOfWell(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {
            Item.SetResultDataType(ResultDataType.PerMeas, false);

            // An empty filtered series writes no row at all for this well or sample.
            if (rows.Count() == 0)
            {
                return;
            }
            //Schreiben der Ergenisse für die Rows
            var chosenRow = MaxRow(rows);
            if (chosenRow != null)
            {
                //if there is valid moment with the maximum
                newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(chosenRow);

                newRow.Value = new ÜberValue
                {
                    Value = chosenRow.Value.Value,
                    Unit = chosenRow.Value.Unit,
                    ResultValueType = chosenRow.Value.ResultValueType
                };
            }
            else
            {
                //there is something bad with the data or there was no samples pass throught the filter
                newRow.Value = new ÜberValue
                {
                    Value = double.NaN,
                    ResultValueType = ResultValueTypes.None
                };
            }

            Item.ResultData.Add(newRow);
        }

        private void PerformMaxRate(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow, IEnumerable<ResultRow> filteredOkRows)
        {
            Item.SetResultDataType(ResultDataType.PerWell, false);

            double result = double.NaN;
            // FindRate fills chosenValues with the readings of the steepest window. The list stays
            // empty when the series is shorter than KineticWindow, and FindRate then returns 0.
            List<ResultRow> chosenValues = new List<ResultRow>();

            // calculating the K param of all four parameter ranges and select only the 
            // maximum of the calculated Ks 
            double k = FindRate(filteredOkRows, 0, false, chosenValues);

            if (double.IsNaN(k))
            {
                // K is invalid - rely should be invalid
                newRow.Value.Value = double.NaN;
                Item.ResultData.Add(newRow);
                return;
            }

            result = k;

            // The window slope is scaled like the average rate: times 100, then times 60 or 3600
            // for per-minute or per-hour units.
            result = result * 100;

            if (RateUnit == KineticRateUnit.PerMinute)
            {
                result *= 60;
            }
            else if (RateUnit == KineticRateUnit.PerHour)
            {
                result *= 3600;
            }

            // kParams is negative but reaction should be increasig reaction and vice versa
            switch (ReactionType)
            {
                // FindRate already zeroes positive slopes for PositiveReaction and negative ones
                // for NegativeReaction. So PositiveReaction reports the size of a falling slope
                // and NegativeReaction keeps a rising slope as it is. A series with only
                // wrong-sign windows ends with no chosen window and gets NaN below.
                case ReactionType.NegativeReaction:
                    if (result < 0)
                    {
                        result = double.NaN;
                    }
                    break;
                case ReactionType.PositiveReaction:
                    if (result > 0)
                    {
                        result = double.NaN;
                    }
                    else
                    {
                        result = Math.Abs(result);
                    }
                    break;
                // FindBestReaction keeps the steepest slope of either sign, with its sign.
                case ReactionType.FindBestReaction:
                default:
                    break;
            }

            if (chosenValues.Count > 0)
            {
                // The output row is built from the first reading of the steepest window and
                // carries the scaled rate.
                newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(chosenValues[0]);
                newRow.Value.Value = result;
            }
            else
            {
                // claculation worked but K is not valid
                if (rows.Count() > 0)
                {
                    // Without a chosen window the rate is reported as NaN.
                    newRow.Value.Value = double.NaN;
                    newRow.Saturated = false;
                }
            }

            newRow.Value.ResultValueType = ResultValueTypes.Rate;
            Item.ResultData.Add(newRow);
        }

        /// <summary>
        /// Finds when the readings first move past the threshold and stay past it for KineticWindow
        /// readings, then reports the interpolated time since the first filtered reading. Returns
        /// false only for invalid settings or a failed fit, and writes a NaN row when no crossing
        /// is found.
        /// </summary>
        private bool PerformTimeToChange(IEnumerable<ResultRow> rows, ref KineticReductionResultRow newRow)
        {
            // RateUnit is overwritten with PerSecond here, so the final conversion always uses the
            // per-second divisor, and the property keeps PerSecond after the call.
            RateUnit = KineticRateUnit.PerSecond;

            if (InterpolateTime)
            {
                Item.SetResultDataType(ResultDataType.PerMeasAndTime, false);
            }
            else
            {
                Item.SetResultDataType(ResultDataType.PerMeas, false);
            }

            var windowSize = KineticWindow;
            // The window must hold 2 to 100 readings; each invalid setting below adds a warning
            // and returns false without writing a row.
            if (windowSize < 2 || windowSize > 100)
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticInvalidWindowsSize,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            if (UseZeroBase && (KineticChangeType == KineticChangeType.RelativeChange))
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticTimeToChangeBaseZeroRelative,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            if (ChangeValue == 0)
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticTimeToChangeZeroChangeInvalid,
                    Property = nameof(ChangeValue),
                    StepId = Step.Id
                });
                return false;
            }

            // The template row's time is cleared so that rows written from it do not show the
            // earliest reading's time.
            newRow.MeasurementTime = double.NaN;

            // ordering the metrics by interation
            List<ResultRow> orderedRows = rows.OrderBy(r => r.Iteration).ToList();
            
            // if there is no data - stop
            if (orderedRows.Count == 0)
            {
                // An empty filtered series is not an error: a NaN time row is written and true is
                // returned.
                newRow.Value = new ÜberValue { Value = double.NaN, Unit = string.Empty, ResultValueType = ResultValueTypes.Time };
                Item.ResultData.Add(newRow);
                return true;
            }

            double baseValue = 0;
            double maxChange;

            // The sign of ChangeValue picks the direction: a positive value looks for a rise to
            // the threshold, a negative one for a fall.
            bool positiveChange = ChangeValue > 0;
            int baseline = NumberOfReadings;

            if (FromBeginning == false)
            {
                baseline *= -1;
            }

            // The baseline is averaged from the first or last NumberOfReadings filtered readings;
            // with UseZeroBase the threshold is measured from 0.
            if (UseZeroBase == false)
            {
                baseValue = SolveBaseValue(rows, baseline);
            }
            else
            {
                baseline = 0; // if zero base is being used - baseline readings should be ignored
            }

            // The threshold is baseValue + maxChange. RelativeChange treats ChangeValue as a
            // percentage of the baseline's magnitude: baseline 200 and ChangeValue 10 give 20 and
            // a threshold of 220, while baseline -200 and ChangeValue -10 give -20 and -220.
            if (KineticChangeType == KineticChangeType.RelativeChange)
            {
                maxChange = Math.Abs(baseValue) * ChangeValue / 100;
            }
            else
            {
                maxChange = ChangeValue;
            }

            // lastIndex keeps i + j inside the list for every j below windowSize; with 4 readings
            // and a window of 2, i runs from 0 to 2.
            int lastIndex = orderedRows.Count - windowSize + 1;
            bool allPresent;
            int found = -1;

            // This is an adaptation of the intent of the C++ code;
            // It would be worth a second look at some point. 
            int i;
            // calculated records that an earlier reading was still on the near side of the
            // threshold. A crossing only counts after such a reading, so found is never 0 and
            // found - 1 is a valid index for interpolation.
            bool calculated = false;
            for (i = 0; i < lastIndex; i++)
            {
                
                allPresent = true;

                // Rising case: a reading below the threshold arms the search. The crossing is the
                // first reading at or above the threshold whose next windowSize - 1 readings are
                // also at or above it. For threshold 220, window 2 and values 200, 210, 225, 230,
                // index 2 is found.
                if (positiveChange)
                {
                    if (orderedRows[i].Value.Value < baseValue + maxChange)
                    {
                        calculated = true;
                    }
                    else
                    {
                        if (calculated)
                        {
                            for (int j = 1; j < windowSize; ++j)
                            {
                                if (orderedRows[i + j].Value.Value < baseValue + maxChange)
                                {
                                    allPresent = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Readings that are already past the threshold before any reading
                            // below it are skipped.
                            continue;
                        }
                        if (allPresent == false)
                        {
                            continue;
                        }

                        found = i;
                        break;
                    }
                }
                else
                {
                    // Falling case, mirroring the rising one: a reading above the threshold arms
                    // the search, and the crossing is the first reading at or below it followed by
                    // windowSize - 1 more at or below it.
                    if (orderedRows[i].Value.Value > baseValue + maxChange)
                    {
                        calculated = true;
                    }
                    else
                    {
                        if (calculated)
                        {
                            for (int j = 1; j < windowSize; ++j)
                            {
                                if (orderedRows[i + j].Value.Value > baseValue + maxChange)
                                {
                                    allPresent = false;
                                    break;
                                }
                            }
                            if (allPresent)
                            {
                                found = i;
                                break;
                            }
                        }
                    }
                }
            }

            // No crossing is not an error either: a NaN time row is written and true is returned.
            if (found == -1)
            {
                newRow.Value.Value = double.NaN;
                newRow.Value.Unit = string.Empty;
                newRow.Value.ResultValueType = ResultValueTypes.Time;
                Item.ResultData.Add(newRow);
                return true;
            }
            // Without interpolation the crossing reading's own value, not its time, is written,
            // with NaN for a disabled or saturated reading.
            if (InterpolateTime == false)
            {
                ResultRow foundRow = orderedRows[found];
                newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(foundRow);

                newRow.Value = new ÜberValue { Value = foundRow.Disabled || foundRow.Saturated ? double.NaN : foundRow.Value.Value, Unit = foundRow.Value.Unit, ResultValueType = foundRow.Value.ResultValueType };
                Item.ResultData.Add(newRow);
                return true;
            }

            // The crossing lies between the reading just before found and the found reading, and
            // their two points define the line used for interpolation.
            double t0 = orderedRows[found - 1].MeasurementTime;
            double y0 = orderedRows[found - 1].Value.Value;
            double t1 = orderedRows[found].MeasurementTime;
            double y1 = orderedRows[found].Value.Value;

            double[] xPoints = new[] { t0, t1 };
            double[] yPoints = new[] { y0, y1 };

            // Extrapolation is switched on before fitting; a failed fit adds a warning and returns
            // false.
            LinearRegressionFit fit = new LinearRegressionFit(xPoints, yPoints, false);
            fit.IsExtrapolate = true;
            if (fit.FitIt() == false)
            {
                Errors.Add(new ValidationError()
                {
                    Category = ValidationErrorCategory.Calculations,
                    Severity = Severity.Warning,
                    Message = Resources.Calculations.KineticTimeToChangeCalculationFailed,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            double searchForY = baseValue + maxChange;
            // The time at which the line reaches the threshold; with points (100, 210) and (200,
            // 225) and threshold 220, the straight line through them gives about 166.67.
            double searchedForX = fit.GetXGivenY(searchForY, false);
            double epsilon = 0.000001;
            // When Comparisons.Compare, given an epsilon of 0.000001, matches the result to an end
            // time, that end time is used exactly.
            if (Comparisons.Compare(searchedForX, t0,epsilon))
            {
                searchedForX = t0;
            }
            if (Comparisons.Compare(searchedForX, t1, epsilon))
            {
                searchedForX = t1;
            }

            //adjusting on the startTime begining with 0

            searchedForX -= orderedRows.First().MeasurementTime;

            // data is given in seconds convert the unit
            if (RateUnit == KineticRateUnit.PerSecond)
            {
                // The time is first made relative to the first filtered reading and then divided;
                // since RateUnit is PerSecond here, this branch always applies, so 166.67 from a
                // start of 0 becomes 1.6667. The minute and hour divisors are 60 and 3600 times
                // the second divisor.
                searchedForX /= 100;
            }
            else if (RateUnit == KineticRateUnit.PerMinute)
            {
                searchedForX /= 6000;
            }
            else
            {
                searchedForX /= 360000;
            }

            // The result row is built from the crossing reading and carries the time, with no
            // unit.
            newRow = ResultRow.Construct<ResultRow, KineticReductionResultRow>(orderedRows[found]);
            newRow.Value = new ÜberValue { Value = searchedForX, Unit = string.Empty, ResultValueType = ResultValueTypes.Time };            
            Item.ResultData.Add(newRow);
            return true;
        }

       /// <summary>
       /// Returns the least-squares slope of value against measurement time, using only readings
       /// whose time and value are both numbers. Fewer than two such readings give NaN, and if all
       /// their times are equal the denominator is zero.
       /// </summary>
       private double SolveKParam(IEnumerable<ResultRow> rows)
        {
            int N = rows.Count(r => !double.IsNaN(r.MeasurementTime) && !double.IsNaN(r.Value.Value));
            if (N < 2)
            {
                return double.NaN;
            }

            double xysum = 0, xxsum = 0, xsum = 0, ysum = 0;
            foreach (ResultRow row in rows)
            {
                if (!double.IsNaN(row.MeasurementTime) && !double.IsNaN(row.Value.Value))
                {
                    double x = row.MeasurementTime;
                    double y = row.Value.Value;
                    xysum += x * y;
                    xsum += x;
                    ysum += y;
                    xxsum += x * x;
                }
            }

            // Slope = (N·Σxy − Σx·Σy) / (N·Σx² − (Σx)²); for times 0, 100, 200 and values 1, 2, 3
            // this is (2400 − 1800) / (150000 − 90000) = 0.01.
            return (N * xysum - xsum * ysum) / (N * xxsum - xsum * xsum);
        }

        /// <summary>
        /// Averages the first baseline readings when baseline is positive or the last -baseline
        /// readings when it is negative, by position in the given sequence; 0 gives a base of 0.
        /// With 5 readings and baseline -2, positions 3 and 4 are used.
        /// </summary>
        private double SolveBaseValue(IEnumerable<ResultRow> rows, int baseline)
        {
            double baseValue = 0;

            int start = 0;
            int end = 0;

            if (baseline == 0)
            {
                return baseValue;
            }

            if (baseline > 0)
            {
                start = 0;
                end = baseline - 1;
            }
            else if (baseline < 0)
            {
                start = rows.Count() + baseline;
                end = rows.Count() - 1;
            }

            baseValue = CalculateAvgValues(start, end, rows);

            return baseValue;
        }

        /// <summary>
        /// Averages positions start..end inclusive and skips readings that BasicValueCheck does not
        /// mark Calculateable. A reversed or out-of-range span returns NaN, for example 3 baseline
        /// readings asked of 2 rows.
        /// </summary>
        private double CalculateAvgValues(int start, int end, IEnumerable<ResultRow> rows)
        {
            double result = 0;
            Int32 skippedCount = 0;

            if ((end - start) < 0 || end > (rows.Count() - 1) || start < 0)
            {
                return double.NaN;
            }

            //make a list for calculation
            List<ResultRow> rowList = rows.ToList();
            for (int i = start; i <= end; i++)
            {
                ResultRowState resultRowState = rowList[i].BasicValueCheck();
                if (resultRowState.HasFlag(ResultRowState.Calculateable) == false)
                {
                    ++skippedCount;
                    continue;
                }

                result += rowList[i].Value.Value;
            }
            // The divisor counts only the readings that were used; if every reading was skipped it
            // is 0, and the result is 0/0, which is NaN.
            var count = end - start + 1 - skippedCount; //number of valid samples
            result = result / count;

            return result;
        }

        /// <summary>
        /// Slides a window of KineticWindow consecutive readings along the series one reading at a
        /// time and takes the least-squares slope of each window; with window 3 and readings r1..r5
        /// the windows are r1-r3, r2-r4 and r3-r5.
        /// </summary>
        private double FindRate(IEnumerable<ResultRow> rows, double rate, bool useRate, List<ResultRow> maxRateValues)
        {
            List<ResultRow> values = new List<ResultRow>();
            double currentMaxRate = 0;
 
            // for all the samples do the calculation
            foreach (ResultRow row in rows)
            {
                values.Add(row);

                if (values.Count >= KineticWindow)
                {
                    // KWindow has a size of at least 5 - first calculation is error free
                    double k = SolveKParam(values);

                    // Slopes of the sign the reaction type excludes are zeroed so they can never
                    // be picked as the maximum.
                    if ((ReactionType == ReactionType.PositiveReaction && k > 0) || ((ReactionType == ReactionType.NegativeReaction && k < 0)))
                    {
                        k = 0;
                    }

                    // In max mode the slope with the largest magnitude wins, ties keep the earlier
                    // window, and maxRateValues is replaced with that window's readings. A NaN
                    // slope never wins because its comparison is false, and the starting value of
                    // 0 is returned when no window beats it.
                    if (useRate == false)
                    {
                        // saving the max values
                        if (Math.Abs(k) > Math.Abs(currentMaxRate))
                        {
                            currentMaxRate = k;
                            maxRateValues.Clear();
                            maxRateValues.AddRange(values.ToArray());
                        }
                    }
                    else
                    {
                        // if the current K is similar to given K (useRate is true)
                        if ((Math.Abs(rate) - Math.Abs(k)) <= 0.00001)
                        {
                            // set and return thge found value       
                            maxRateValues.AddRange(values.ToArray());
                            // In rate mode the first window whose slope magnitude is at least
                            // |rate| minus 0.00001 is appended to maxRateValues and the method
                            // stops; currentMaxRate is not updated in this mode, so 0 is returned.
                            return currentMaxRate; ;
                        }
                    }
                    // Dropping the oldest reading keeps the window at KineticWindow readings for
                    // the next step.
                    values.RemoveAt(0);
                }
            }
            return currentMaxRate;
        }

        private double Max(List<ResultRow> rowsValues)
        {
            double max = Double.MinValue;
            foreach(ResultRow row in rowsValues)
            {
                if (double.IsNaN(row.Value.Value))
                    continue;

                if (row.Value.Value > max)
                {
                    max = row.Value.Value;
                }
            }
            return max;
        }

        /// <summary>
        /// Returns the first reading with the greatest non-NaN value, or null when there is none,
        /// for example when every value is NaN.
        /// </summary>
        private ResultRow MaxRow(IEnumerable<ResultRow> rows)
        {
            double max = Double.MinValue;
            double tempValue = 0;
            ResultRow foundRow = null;
           
            foreach (ResultRow r in rows)
            {      
                if (double.IsNaN(r.Value.Value))
                    continue;

                tempValue = r.Value.Value;
                if (tempValue > max)
                {
                    foundRow = r;
                    max = tempValue;
                }
            }
            
            return foundRow;
        }

        /// <summary>
        /// Clears IsKinetic and sets it again only for baseline subtraction and reading range,
        /// which write one row per reading. It is set when the result rows do not share exactly one
        /// iteration, and an empty result list also counts.
        /// </summary>
        private void UpdateIsKinetic()
        {
            Item.IsKinetic = false;
            if (CalculationType == CalculationType.KineticBaseSubtract || CalculationType == CalculationType.KineticReadRange)
            {
                // known kinetic calculations where we know if they ar kinetic or not
                if (Item.ResultData.GroupBy(r => r.Iteration).Count() != 1)
                {
                    Item.IsKinetic = true;
                }
            }
        }
    }
}
