/*
 * Tests the calculations that condense or combine measurement results: multipoint, spectral and
 * kinetic reductions, merging of kinetic steps, and the basic arithmetic between two sources. Each
 * test builds a fresh `Bench`, creates raw results with the `MeasurementTests` helpers (`Results`,
 * `Raw`, `Filters`, `Kinetic`), runs one calculation step on them, and compares the values through
 * `Values` or `Row`. `Series` produces kinetic data with one row per plate well and iteration. The
 * expected strings list the results in row order, optionally prefixed by a label such as the
 * excitation wavelength or the iteration.
 */
using System;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Xunit;
using static Brimerel.MIP.Reader.Calculations.Tests.MeasurementTests;
using Res = Brimerel.MIP.Reader.Calculations.Resources.Calculations;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    public class ReductionTests
    {
        /// <summary>
        /// Used as the label selector for `Values`, so each value is written as "excitation:value".
        /// </summary>
        private static readonly Func<ResultRow, int> Ex = r => r.ExcitationWavelength;

        [Theory]
        [InlineData(CalculationType.Average, "4 40")]
        [InlineData(CalculationType.Sum, "16 160")]
        [InlineData(CalculationType.StandardDeviation, "3.559 35.5903")]
        [InlineData(CalculationType.MinimumReduction, "1 10")]
        [InlineData(CalculationType.MaximumReduction, "9 90")]
        [InlineData(CalculationType.Range, "8 80")]
        [InlineData(CalculationType.Range, "48 480", 0)]
        public void MultipointReductionCondensesTheValidPointsOfEachWell(CalculationType type, string expected, int saturated = 5)
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            // Each well gets six points. The second well's values are ten times the first's. The
            // points are laid out on a 3×2 grid by p % 3 and p / 3.
            var results = new[] { 1.0, 2, 4, 9, 100, 50 }.SelectMany((v, p) => Results(bench, 450, 0, 0, v, 10 * v).Select(r =>
            {
                r.WellPointX = p % 3;
                r.WellPointY = p / 3;
                // Point 4 (100) is always disabled, and the point at index `saturated` is flagged
                // as saturated. By default that is point 5 (50), which leaves 1, 2, 4 and 9 as the
                // valid points.
                r.Disabled = p == 4;
                r.Saturation = p == saturated;
                return r;
            })).ToList();
            var step = Filters(450);
            step.IsMultipoint = true;
            var raw = Raw(bench, step, results);

            // From 1, 2, 4 and 9: the sum is 16, the average 4, the range 9 − 1 = 8, and the SD
            // √(38/3) ≈ 3.559. With `saturated = 0`, the value 1 drops out and 50 returns, so the
            // range is 50 − 2 = 48.
            var reduced = bench.Run(new MultipointReduction(), new ReductionStep { CalculationType = type }, raw);

            Assert.Empty(reduced.Errors);
            Assert.Equal(expected, Values(bench, reduced));
            // Reduced rows carry no saturation flag, keep the 450 nm wavelength, and are no longer
            // multipoint.
            Assert.All(reduced.Item.ResultData, r => Assert.False(r.Saturated));
            Assert.All(reduced.Item.ResultData, r => Assert.Equal(450, r.ExcitationWavelength));
            Assert.False(reduced.Item.IsMultipoint);
        }

        [Theory]
        [InlineData(CalculationType.Maximum, 400, 500, 0, 0, "470:8 470:16")]
        [InlineData(CalculationType.Maximum, 400, 450, 0, 0, "420:5 420:10")]
        [InlineData(CalculationType.PeakSearch, 400, 500, 6, 2, "470:8 420:10 470:16")]
        [InlineData(CalculationType.PeakSearch, 400, 500, 1, 3, "470:8 470:16")]
        [InlineData(CalculationType.RatioWithinSpectrum, 420, 470, 0, 0, "0:0.625 0:0.625")]
        [InlineData(CalculationType.RatioBetweenSpectra, 460, 480, 0, 0, "460:0.5 470:0.5 480:0.5 460:1 470:1 480:1")]
        [InlineData(CalculationType.SelectWavelengthRange, 420, 440, 0, 0, "420:5 430:2 440:1 420:10 430:4 440:2")]
        [InlineData(CalculationType.SelectSingleWavelength, 470, 0, 0, 0, "470:8 470:16")]
        [InlineData(CalculationType.Normalization, 460, 480, 0, 0, "460:0.375 470:1 480:0.375 460:0.375 470:1 480:0.375")]
        public void SpectralReductionReducesTheSpectrumOfEachWell(CalculationType type, int start, int end, double threshold, int window, string expected)
        {
            var bench = new Bench();
            var sample = bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            // A third well without a sample is added. It receives the value 7 at every wavelength,
            // and none of its rows may appear in the output.
            bench.NextWell();
            // The points are at 400..500 nm in 10 nm steps, with a small peak of 5 at 420 and a
            // larger one of 8 at 470. The second well has twice these values.
            var spectrum = new[] { 1.0, 2, 5, 2, 1, 1, 3, 8, 3, 1, 1 };
            var raw = Raw(bench, new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 10 },
                spectrum.SelectMany((v, i) => Results(bench, 400 + 10 * i, 0, 0, v, 2 * v, 7)).ToList());
            // The reference is the replicate of the sample's second well, so in the
            // between-spectra ratio the first well gives 3/6, 8/16 and 3/6, which are all 0.5, and
            // the second well gives 1.
            var step = new SpectralReductionStep { CalculationType = type, StartWavelength = start, EndWavelength = end, Threshold = threshold, Window = window, Reference = bench.Plate.Wells[1].Replicate };

            // Worked cases. The maximum over 400..450 finds 420. With threshold 6, the first
            // well's 5 at 420 is dropped but the doubled 10 is kept. Ratio within the spectrum
            // gives 5/8 = 0.625 at wavelength 0. Normalization divides by the range maximum of 8,
            // so 3 becomes 0.375.
            var reduced = bench.Run(new SpectralReduction(), step, raw);

            Assert.Empty(reduced.Errors);
            Assert.Equal(expected, Values(bench, reduced, Ex));
            Assert.All(reduced.Item.ResultData, r => Assert.Same(sample, r.Sample));
            if (type == CalculationType.SelectWavelengthRange)
            {
                // Selecting a range narrows the reduced item's spectrum to 420..440, while the raw
                // measurement's spectrum still starts at 400.
                Assert.Equal((420, 440), (reduced.Item.WavelengthInfo.ExcitationSpectrum.Start, reduced.Item.WavelengthInfo.ExcitationSpectrum.End));
                Assert.Equal(400, raw.Item.WavelengthInfo.ExcitationSpectrum.Start);
            }
        }

        [Fact]
        public void SpectralAndMultipointReductionsReportDataTheyCannotReduce()
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            // The spectrum has only two points, 400 and 500, with a 100 nm step.
            var spectral = Raw(bench, new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 100 }, Results(bench, 400, 0, 0, 1, 2).Concat(Results(bench, 500, 0, 0, 3, 4)).ToList());
            // Wrapping filters in `Kinetic` gives non-spectral kinetic data, which each reduction
            // must refuse.
            var endpoint = Raw(bench, Kinetic(Filters(450)), Results(bench, 450, 0, 0, 1, 2));
            // Runs one step and returns the message of its single error, failing if there is not
            // exactly one.
            Func<CalculationBase, ReductionStep, CalculationBase, string> message = (calculation, step, parent) => Assert.Single(bench.Run(calculation, step, parent).Errors).Message;

            Assert.Equal(Res.SpectralReductionDataNotSpectral, message(new SpectralReduction(), new SpectralReductionStep { CalculationType = CalculationType.Maximum }, endpoint));
            // A start of 390 lies below the measured 400, and the message is formatted with the
            // measured bounds 400 and 500.
            Assert.Equal(string.Format(Res.WavelengthOutOfRangeError, 400, 500), message(new SpectralReduction(), new SpectralReductionStep { CalculationType = CalculationType.Maximum, StartWavelength = 390, EndWavelength = 500 }, spectral));
            Assert.Equal(Res.SpectralDataNotSupported, message(new MultipointReduction(), new ReductionStep(), spectral));
            Assert.Equal(Res.KineticDataNotSupported, message(new MultipointReduction(), new ReductionStep(), endpoint));
            // The sample groups are cleared last, so the earlier checks still ran with a target
            // group, and only this last case reports its absence.
            bench.Layout.SampleGroups.Clear();
            Assert.Equal(Res.NoTargetGroupDefined, message(new SpectralReduction(), new SpectralReductionStep { CalculationType = CalculationType.Maximum, StartWavelength = 400, EndWavelength = 500 }, spectral));
        }

        private static RawMeasurement Series(Bench bench, int iterations, Func<int, int, double> value)
        {
            // For each iteration i there is one 450 nm row per plate well k, in well order, with
            // the value `value(k, i)`.
            var results = Enumerable.Range(0, iterations).SelectMany(i => Results(bench, 450, 0, i, bench.Plate.Wells.Select((w, k) => value(k, i)).ToArray())).ToList();
            return Raw(bench, Kinetic(Filters(450)), results);
        }

        [Fact]
        public void KineticReductionGivesTheAverageRateOfEachWell()
        {
            var bench = new Bench();
            var a = bench.AddSample("A", SampleType.Unknown, 2, dilution: 1);
            var b = bench.AddSample("B", SampleType.Unknown, 1, dilution: 1);
            // Wells 0 and 1 belong to A and rise by 2 per iteration. Well 2 (B) falls by 0.5. The
            // expected 120 and −30 per minute show one second per iteration (2·60 and −0.5·60).
            var raw = Series(bench, 6, (k, i) => k == 2 ? 5 - 0.5 * i : 1 + 2 * k + 2 * i);
            // Disabling a reading of well 0 leaves its rate at 120, because the remaining points
            // still lie on the same line.
            raw.Results.Single(r => r.Well == bench.Plate.Wells[0] && r.Iteration == 3).Disabled = true;
            raw.Calculate();
            var step = new KineticReductionStep { CalculationType = CalculationType.KineticAvgRate, ReadingsBegin = 0, ReadingsEnd = 5, RateUnit = KineticRateUnit.PerMinute };

            var rates = bench.Run(new KineticReduction(), step, raw);

            Assert.Empty(rates.Errors);
            Assert.Equal("120 120 -30", Values(bench, rates));
            Assert.False(rates.Item.IsKinetic);
            Assert.True(rates.Item.ResultDataType.HasFlag(ResultDataType.PerWell));
        }

        /// <summary>
        /// Readings 0..7 of the series shared by the kinetic cases. Expected results are written as
        /// "iteration:value".
        /// </summary>
        private const string S = "2 2 4 8 14 16 17 17";

        /// <summary>
        /// Worked cases. The base from the first two readings is 2, and from readings 2–3 it is 6.
        /// The average is 80/8 = 10. The trapezoid integral is 2+3+6+11+15+16.5+17 = 70.5. The
        /// regression slope over 4, 8, 14, 16 is 21/5 = 4.2 per second, which is 15120 per hour.
        /// The steepest step, 8 → 14, gives 6 at reading 3. The target 2 + 5 = 7 is crossed between
        /// 4 and 8, at 2 + 3/4 = 2.75.
        /// </summary>
        public static TheoryData<string, KineticReductionStep, string> KineticCases => new TheoryData<string, KineticReductionStep, string>
        {
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticRead, Reading = 3, ReadingsEnd = 7 }, "3:8" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticReadRange, ReadingsBegin = 2, ReadingsEnd = 4 }, "2:4 3:8 4:14" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticMax, ReadingsEnd = 7 }, "6:17" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticBaseSubtract, ReadingsEnd = 3, NumberOfReadings = 2, FromBeginning = true }, "0:0 1:0 2:2 3:6" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticBaseSubtract, ReadingsEnd = 3, NumberOfReadings = 2, FromBeginning = false }, "0:-4 1:-4 2:-2 3:2" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticAvg, ReadingsEnd = 7 }, "0:10" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticIntegral, ReadingsEnd = 7 }, "0:70.5" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticAvgRate, ReadingsBegin = 2, ReadingsEnd = 5, RateUnit = KineticRateUnit.PerHour }, "0:15120" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticMaxRate, ReadingsEnd = 7, KineticWindow = 2, ReactionType = ReactionType.FindBestReaction }, "3:6" },
            { S, new KineticReductionStep { CalculationType = CalculationType.KineticTimeToChange, ReadingsEnd = 7, NumberOfReadings = 2, FromBeginning = true, KineticWindow = 2, ChangeValue = 5 }, "3:2.75" },
            { "0 0 10 10 0 10 10 10", new KineticReductionStep { CalculationType = CalculationType.KineticTimeToChange, ReadingsEnd = 7, UseZeroBase = true, KineticWindow = 3, ChangeValue = 5 }, "5:4.5" },
            { "10 10 0 0 10 0 0 0", new KineticReductionStep { CalculationType = CalculationType.KineticTimeToChange, ReadingsEnd = 7, NumberOfReadings = 2, FromBeginning = true, KineticWindow = 3, ChangeValue = -50, KineticChangeType = KineticChangeType.RelativeChange }, "5:4.5" },
        };

        [Theory]
        [MemberData(nameof(KineticCases))]
        public void KineticReductionReducesTheSeriesOfAWell(string series, KineticReductionStep step, string expected)
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 1, dilution: 1);
            var values = series.Split(' ').Select(double.Parse).ToArray();
            // Only one well exists, so every iteration contributes a single row, labelled by its
            // iteration.
            var raw = Series(bench, values.Length, (k, i) => values[i]);

            var reduced = bench.Run(new KineticReduction(), step, raw);

            Assert.Empty(reduced.Errors);
            Assert.Equal(expected, Values(bench, reduced, r => r.Iteration));
        }

        [Fact]
        public void KineticReductionWarnsOfReadingsAndParametersItCannotUse()
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            // The readings run from 0 to 3, so reading 4 and five baseline readings both exceed
            // the data.
            var raw = Series(bench, 4, (k, i) => i);
            // `Distinct` lets a message repeated across the sample's two wells count once before
            // `Assert.Single`.
            Func<KineticReductionStep, string> message = step => Assert.Single(bench.Run(new KineticReduction(), step, raw).Errors.Select(e => e.Message).Distinct());
            Func<int, double, bool, KineticChangeType, int, KineticReductionStep> toChange = (window, change, zeroBase, type, readings) => new KineticReductionStep
            {
                CalculationType = CalculationType.KineticTimeToChange, ReadingsEnd = 3, KineticWindow = window, ChangeValue = change, UseZeroBase = zeroBase, KineticChangeType = type, NumberOfReadings = readings
            };

            // A single reading beyond the last one yields one warning and no rows, not one warning
            // per well.
            var beyondLast = bench.Run(new KineticReduction(), new KineticReductionStep { CalculationType = CalculationType.KineticRead, Reading = 4, ReadingsEnd = 3 }, raw);
            Assert.Equal(Severity.Warning, Assert.Single(beyondLast.Errors).Severity);
            Assert.Equal(Res.KineticReadingImpossible, beyondLast.Errors[0].Message);
            Assert.Empty(beyondLast.Item.ResultData);
            Assert.Equal(Res.KineticReadingsImpossible, message(new KineticReductionStep { CalculationType = CalculationType.KineticAvg, ReadingsBegin = 3, ReadingsEnd = 2 }));
            // The cases are: a window of 1, a zero change, a relative change with a zero base, and
            // more baseline readings than exist.
            Assert.Equal(Res.KineticInvalidWindowsSize, message(toChange(1, 5, true, KineticChangeType.AbsoluteChange, 0)));
            Assert.Equal(Res.KineticTimeToChangeZeroChangeInvalid, message(toChange(2, 0, true, KineticChangeType.AbsoluteChange, 0)));
            Assert.Equal(Res.KineticTimeToChangeBaseZeroRelative, message(toChange(2, 5, true, KineticChangeType.RelativeChange, 0)));
            Assert.Equal(Res.KineticBaselinePointsTooHigh, message(toChange(2, 5, false, KineticChangeType.AbsoluteChange, 5)));
        }

        [Fact]
        public void MergeJoinsTheKineticSeriesOfStepsWithContinuedIterations()
        {
            var bench = new Bench();
            var sample = bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            bench.AddSample("S", SampleType.Standard, 1, 1);
            // The plate has three wells (k = 0..2). The first step has iterations 0–2 with values
            // 100k + i, and the second has iterations 0–1 with values 100k + 50 + i.
            var first = Series(bench, 3, (k, i) => 100 * k + i);
            var second = Series(bench, 2, (k, i) => 100 * k + 50 + i);

            var merged = bench.Run(new Merge(), new MergeDataStep { Steps = { first.Step, second.Step } }, first);

            Assert.Empty(merged.Errors);
            // 5 iterations × 3 wells = 15 rows. The second step's readings continue at iterations
            // 3 and 4, so the well with k = 1 reads 100, 101, 102, 150, 151.
            Assert.Equal(15, merged.Item.ResultData.Count);
            Assert.Equal("0:100 1:101 2:102 3:150 4:151", string.Join(" ", Enumerable.Range(0, 5).Select(i => i + ":" + Row(merged, sample, "2", i).Value.Value)));
            Assert.True(merged.Item.IsKinetic && merged.Item.ResultDataType.HasFlag(ResultDataType.Single));
            // Merging needs at least two steps. With one, it reports an error and yields no rows.
            var single = bench.Run(new Merge(), new MergeDataStep { Steps = { first.Step } }, first);
            Assert.Equal(Res.MoreItemsNeeded, Assert.Single(single.Errors).Message);
            Assert.Empty(single.Item.ResultData);
        }

        private static BasicCalculationStep Basic(CalculationType type, Step a, Step b, double factor = 1, int exA = 0, int exB = 0)
        {
            // Both emission wavelengths are fixed at 0, so the sources are picked by excitation
            // wavelength only.
            return new BasicCalculationStep { CalculationType = type, DataSourceA = a, DataSourceB = b, Factor = factor, ExcitationWavelengthA = exA, EmissionWavelengthA = 0, ExcitationWavelengthB = exB, EmissionWavelengthB = 0 };
        }

        [Fact]
        public void BasicCalculationGivesTheRatioOfTwoStepsPerWell()
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            bench.AddSample("S", SampleType.Standard, 1, 1);
            // The fourth well has no sample. Source B gives it 0, so its ratio 4/0 comes out as
            // NaN, not as an error.
            bench.NextWell();
            var a = Raw(bench, Filters(450), Results(bench, 450, 0, 0, 1, 3, 6, 4));
            var b = Raw(bench, Filters(620), Results(bench, 620, 0, 0, 2, 4, 3, 0));

            var ratio = bench.Run(new BasicCalculation(), Basic(CalculationType.Ratio, a.Step, b.Step, exA: 450, exB: 620), a);

            Assert.Empty(ratio.Errors);
            Assert.Equal("0:0.5 0:0.75 0:2 0:NaN", Values(bench, ratio, Ex));
            // A ratio of two wavelengths has no single wavelength of its own, so its default pair
            // is (0, 0).
            Assert.Equal((0, 0), (ratio.Item.WavelengthInfo.GetDefaultSingleWavelengthPair().Ex, ratio.Item.WavelengthInfo.GetDefaultSingleWavelengthPair().Em));

            var perSample = new Bench();
            perSample.AddSample("U", SampleType.Unknown, 1, dilution: 1);
            perSample.AddSample("S", SampleType.Standard, 1, 1);
            perSample.NextWell();
            var sampleA = Raw(perSample, Filters(450), Results(perSample, 450, 0, 0, 1, 6, 4));
            var sampleB = Raw(perSample, Filters(620), Results(perSample, 620, 0, 0, 2, 3, 0));
            // With the `Well` flag on both sources, only 1/2 and 6/3 come back. No row is returned
            // for the sample-less third well (4/0).
            sampleA.Item.ResultDataType |= ResultDataType.Well;
            sampleB.Item.ResultDataType |= ResultDataType.Well;
            Assert.Equal("0:0.5 0:2", Values(perSample, perSample.Run(new BasicCalculation(), Basic(CalculationType.Ratio, sampleA.Step, sampleB.Step, exA: 450, exB: 620), sampleA), Ex));
        }

        [Fact]
        public void BasicCalculationHandlesWavelengthsFactorsSpectraAndMismatchedSources()
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            bench.NextWell();
            // The last well has no sample. Source A gives 2, 6, 1 at 450 nm and 4, 3, 1 at 620 nm.
            // Source B gives 1, 2, 1 at 450 nm.
            var a = Raw(bench, Filters(450, 620), Results(bench, 450, 0, 0, 2, 6, 1).Concat(Results(bench, 620, 0, 0, 4, 3, 1)).ToList());
            var b = Raw(bench, Filters(450), Results(bench, 450, 0, 0, 1, 2, 1));
            Func<BasicCalculationStep, BasicCalculation> run = step => bench.Run(new BasicCalculation(), step, a);

            // A ratio can take both wavelengths from the same source: 2/4, 6/3 and 1/1.
            Assert.Equal("0:0.5 0:2 0:1", Values(bench, run(Basic(CalculationType.Ratio, a.Step, a.Step, exA: 450, exB: 620)), Ex));
            var difference = run(Basic(CalculationType.Difference, a.Step, b.Step, exA: 450, exB: 450));
            // The difference keeps 450 nm as its wavelength: 2−1, 6−2 and 1−1.
            Assert.Equal("450:1 450:4 450:0", Values(bench, difference, Ex));
            Assert.Equal(450, difference.Item.WavelengthInfo.GetDefaultSingleWavelengthPair().Ex);
            // Without a second source, the factor acts on source A alone. Multiplying the 620 nm
            // values by 3 gives 12 and 9, and dividing B's values by 4 gives 0.25, 0.5 and 0.25.
            Assert.Equal("620:12 620:9", Values(bench, run(Basic(CalculationType.Multiplicate, a.Step, null, 3, 620)), Ex));
            Assert.Equal("450:0.25 450:0.5 450:0.25", Values(bench, run(Basic(CalculationType.Divide, b.Step, null, 4)), Ex));
            // A factor of zero in a division is reported as an error.
            Assert.Equal(Res.DivisionByZero, Assert.Single(run(Basic(CalculationType.Divide, b.Step, null, 0)).Errors).Message);

            var kinetic = Series(bench, 1, (k, i) => 1);
            // Mixing endpoint and kinetic sources, or sources with three and two rows, reports the
            // mismatch twice.
            Assert.Equal(new[] { Res.BasicCalcMeasurementTypeMismatch, Res.BasicCalcMeasurementTypeMismatch }, run(Basic(CalculationType.Ratio, b.Step, kinetic.Step)).Errors.Select(e => e.Message));
            var twoWells = Raw(bench, Filters(450), Results(bench, 450, 0, 0, 1, 2, 1).Take(2).ToList());
            Assert.Equal(new[] { Res.BasicCalcNumberOfResultsNotMatching, Res.BasicCalcNumberOfResultsNotMatching }, run(Basic(CalculationType.Difference, b.Step, twoWells.Step)).Errors.Select(e => e.Message));

            var spectrumStep = new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 100 };
            var spectrumA = Raw(bench, spectrumStep, Results(bench, 400, 0, 0, 2, 6, 1).Concat(Results(bench, 500, 0, 0, 4, 3, 1)).ToList());
            var spectrumB = Raw(bench, new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 100 }, Results(bench, 400, 0, 0, 1, 2, 1).Concat(Results(bench, 500, 0, 0, 2, 2, 1)).ToList());
            var spectralRatio = bench.Run(new BasicCalculation(), Basic(CalculationType.Ratio, spectrumStep, spectrumB.Step), spectrumA);
            Assert.Empty(spectralRatio.Errors.Select(e => e.Message));
            // Spectral sources are divided point by point per wavelength and listed well by well:
            // 2/1 and 4/2, then 6/2 and 3/2, then 1/1 and 1/1.
            Assert.Equal("400:2 500:2 400:3 500:1.5 400:1 500:1", Values(bench, spectralRatio, Ex));
        }
    }
}
