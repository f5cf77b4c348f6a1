/*
 * Tests the quality control, normalization and graph calculations against a small simulated plate.
 * Each test adds samples to the shared `Bench`, builds a 450 nm filter measurement whose well
 * values come from the well's X position, and runs a configured step on top of it with `_b.Run`.
 * Quality control results are flattened by `Outcome` and graph data by `Chart`, so one string
 * comparison checks every row in order. Error cases check the message, the severity and that no
 * result data was produced.
 */
using System;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Xunit;
using Res = Brimerel.MIP.Reader.Calculations.Resources.Calculations;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    public class QualityControlAndGraphTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test starts from an
        /// empty bench and its own sample layout.
        /// </summary>
        private readonly Bench _b = new Bench();

        private QualityControl Check(CalculationBase parent, params QCItem[] rules)
        {
            // The step is named "QC", and that name appears in the formula error messages expected
            // by `QualityControlReportsFormulaMistakesWithTheStepAndFormula`.
            return _b.Run(new QualityControl(), new QualityControlStep { Name = "QC", QCItems = rules.ToList() }, parent);
        }

        private static string Outcome(QualityControl qc)
        {
            // Each row becomes "rule index, tag, value, + or -", with at most three decimals.
            // Invariant culture keeps the decimal point a dot on any machine locale.
            return string.Join("; ", qc.Item.ResultData.Cast<QualityControlResultRow>()
                .Select(r => $"{r.RuleIndex} {r.Tag} {r.Value.Value.ToString("0.###", CultureInfo.InvariantCulture)} {(r.Passed ? "+" : "-")}"));
        }

        /// <summary>
        /// Control 1.0 1.2 (average 1.1), S1 2.0 2.5 3.0 (average 2.5, SD 0.5), S2 5 7 (average 6, SD 1.414, CV 23.57%)
        /// </summary>
        private RawMeasurement Samples()
        {
            // Wells are filled in the order the samples are added, so X positions 0..6 map to
            // Control A1–A2, S1 A3–A5 and S2 A6–A7, and each well reads `values[X]`.
            var values = new[] { 1.0, 1.2, 2.0, 2.5, 3.0, 5, 7 };
            _b.AddSample("Control", SampleType.Control, 2, dilution: 1);
            _b.AddSample("S1", SampleType.Unknown, 3, dilution: 1);
            _b.AddSample("S2", SampleType.Unknown, 2, dilution: 1);
            return Reads.Filter(_b, "M", (w, l) => values[w.WellLocationX], 450);
        }

        [Fact]
        public void QualityControlEvaluatesEachSubjectWithItsComparison()
        {
            // Worked outcomes. Rule 0 fails A1 (1 is not above 1.1). Rule 1 keeps only 2.5 inside
            // 2.1..2.6. Rule 2 passes with 6 − 1.1 = 4.9 > 4. Rule 3 fails because |6 − 2.5| = 3.5
            // is not below 3. Rule 4 passes for 2.5 around 2.4. Rule 5 passes with SD 1.414 ≤ 1.5.
            // Rule 6 fails with CV 23.57 ≥ 20. Rule 7 holds, so each term passes. Rule 8 is
            // reversed, so both its terms fail.
            var qc = Check(Samples(),
                new QCItem { QCSubject = QCSubject.WellSampleValue, Comparison = QCComparison.Greater, LowerLimit = "1.1" },
                new QCItem { QCSubject = QCSubject.ResultSample, XFactor = "[S1 SET]", Comparison = QCComparison.Inside, LowerLimit = "2.1", UpperLimit = "2.6" },
                new QCItem { QCSubject = QCSubject.Value, XFactor = "[S2 AVG]-[Control AVG]", Comparison = QCComparison.Greater, LowerLimit = "4" },
                new QCItem { QCSubject = QCSubject.TwoSampleAbsDiff, XFactor = "[S2 AVG]", YFactor = "[S1 AVG]", Comparison = QCComparison.Smaller, UpperLimit = "3" },
                new QCItem { QCSubject = QCSubject.AverageValue, XFactor = "[S1 SET]", Comparison = QCComparison.DeviationPositive, CenterPoint = "2.4", MaxDeviation = "5" },
                new QCItem { QCSubject = QCSubject.StandardDeviationValue, XFactor = "[S2 SET]", Comparison = QCComparison.SmallerOrEqual, UpperLimit = "1.5" },
                new QCItem { QCSubject = QCSubject.CoefficientOfVariation, XFactor = "[S2 SET]", Comparison = QCComparison.Smaller, UpperLimit = "20" },
                new QCItem { QCSubject = QCSubject.Order, XFactor = "[Control AVG] < [S1 AVG] < [S2 AVG]" },
                new QCItem { QCSubject = QCSubject.Order, XFactor = "[S2 AVG] < [S1 AVG]" });

            Assert.Empty(qc.Errors);
            // Rows follow rule order. Per-well rules give one row per well, and order rules give
            // one row per term, tagged with that term's formula.
            Assert.Equal("0 Control A1 1 -; 0 Control A2 1.2 +; 0 S1 A3 2 +; 0 S1 A4 2.5 +; 0 S1 A5 3 +; 0 S2 A6 5 +; 0 S2 A7 7 +; "
                + "1 S1 A3 2 -; 1 S1 A4 2.5 +; 1 S1 A5 3 -; 2 [S2 AVG]-[Control AVG] 4.9 +; 3 ABS([S2 AVG] - [S1 AVG]) 3.5 -; 4 [S1 SET] 2.5 +; "
                + "5 [S2 SET] 1.414 +; 6 [S2 SET] 23.57 -; 7 [Control AVG] 1.1 +; 7 [S1 AVG] 2.5 +; 7 [S2 AVG] 6 +; 8 [S2 AVG] 6 -; 8 [S1 AVG] 2.5 -", Outcome(qc));
        }

        [Fact]
        public void QualityControlGenericRulesRunOverEachSampleOrReplicate()
        {
            // Wildcards expand per sample or per well. "[* SET]" gives one row per sample average:
            // 1.1 fails ≥ 2.5, while 2.5 and 6 pass. "[*]" gives every well, and the inclusive
            // limits let 1.2 and 5 pass while 1 and 7 fail. For "[S1 *]", 2 and 3 each lie 20%
            // from the average 2.5, which exceeds 10, so only 2.5 passes.
            var qc = Check(Samples(),
                new QCItem { QCSubject = QCSubject.AverageValue, XFactor = "[* SET]", Comparison = QCComparison.GreaterOrEqual, LowerLimit = "2.5" },
                new QCItem { QCSubject = QCSubject.Value, XFactor = "[*]", Comparison = QCComparison.InsideOrEqual, LowerLimit = "1.2", UpperLimit = "5" },
                new QCItem { QCSubject = QCSubject.Value, XFactor = "[S1 *]", Comparison = QCComparison.DeviationNegative, CenterPoint = "[S1 AVG]", MaxDeviation = "10" });

            Assert.Empty(qc.Errors);
            Assert.Equal("0 Control SET 1.1 -; 0 S1 SET 2.5 +; 0 S2 SET 6 +; "
                + "1 Control A1 1 -; 1 Control A2 1.2 +; 1 S1 A3 2 +; 1 S1 A4 2.5 +; 1 S1 A5 3 +; 1 S2 A6 5 +; 1 S2 A7 7 -; "
                + "2 S1 A3 2 -; 2 S1 A4 2.5 +; 2 S1 A5 3 -", Outcome(qc));
        }

        [Fact]
        public void QualityControlR2RuleReadsTheParentCurveFitOnceOnEveryRun()
        {
            // The A standards go to the default group and the B standards to G2, added alternately
            // so that even X positions belong to group 1 and odd ones to G2.
            var g2 = _b.AddGroup("G2");
            var signals = new[] { 1.0, 3, 2, 4 };
            for (var c = 1; c <= 4; c++)
            {
                _b.AddSample("A" + c, SampleType.Standard, 1, concentration: c);
                _b.AddSample("B" + c, SampleType.Standard, 1, concentration: c, groups: g2);
            }

            // Group 1 gets signals 1, 3, 2, 4 against concentrations 1..4, giving r = 4/5 and R² =
            // 0.64. G2 gets X + 1 = 2, 4, 6, 8, an exact line with R² = 1.
            var m = Reads.Filter(_b, "M", (w, l) => w.WellLocationX % 2 == 0 ? signals[w.WellLocationX / 2] : w.WellLocationX + 1, 450);
            var curve = _b.Run(new StandardCurve(), new StandardCurveStep { FitType = CurveFitTypes.Linear, SampleGroups = { _b.Group, g2 } }, m);

            // With the 0.9 limit, the group 1 fit at 0.64 fails and the G2 fit passes.
            var qc = Check(curve, new QCItem { QCSubject = QCSubject.R2, R2Limit = "0.9" });
            var first = Outcome(qc);
            // Running the same instance a second time must give the same rows, with no rows left
            // over or duplicated from the first run.
            qc.RetrieveStepParameters(_b.Tree);
            qc.Calculate();

            Assert.Equal("0 Group 1 0.64 -; 0 G2 1 +", first);
            Assert.Equal(first, Outcome(qc));
        }

        [Fact]
        public void QualityControlReportsFormulaMistakesWithTheStepAndFormula()
        {
            // Each rule breaks in a different way. An average is used where replicates are needed.
            // A whole set is used where one number is needed. A comparison is used as a value. A
            // parenthesis is left unbalanced. A wildcard is used in a limit.
            var qc = Check(Samples(),
                new QCItem { QCSubject = QCSubject.ResultSample, XFactor = "[S1 AVG]", Comparison = QCComparison.Greater, LowerLimit = "1" },
                new QCItem { QCSubject = QCSubject.Value, XFactor = "[S1 SET]", Comparison = QCComparison.Greater, LowerLimit = "1" },
                new QCItem { QCSubject = QCSubject.Value, XFactor = "[S1 AVG] > 2", Comparison = QCComparison.Greater, LowerLimit = "1" },
                new QCItem { QCSubject = QCSubject.Value, XFactor = "([S1 AVG]", Comparison = QCComparison.Greater, LowerLimit = "1" },
                new QCItem { QCSubject = QCSubject.WellSampleValue, Comparison = QCComparison.Greater, LowerLimit = "[*]" });

            // When any rule fails to evaluate, no result rows are produced at all.
            Assert.Empty(qc.Item.ResultData);
            // `CollectionIndex` ties each error to the position of its rule in the step.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, qc.Errors.Select(e => e.CollectionIndex));
            Assert.Equal(new[]
            {
                "Fuction Sample used on variable [S1 AVG] requires replicates.",
                "The calculation of a variable in step 'QC' did not produce a concrete result. Please adjust the selected source data to refer to a single values (variable [S1 SET]).",
                "The calculation of a variable in step 'QC' did not result in a number (variable [S1 AVG] > 2).",
                Res.QCErrorCannotEvaluateValueFormula,
                Res.QCErrorWildcardNotAllowed
            }, qc.Errors.Select(e => e.Message));
        }

        /// <summary>
        /// B0 2.0 2.2 (average 2.1) and S1 1.0 0.5 in Group 1; S2 4 3 (average 3.5) in G2
        /// </summary>
        private (RawMeasurement Source, Replicate B0, SampleGroup G2) NormalizationSamples()
        {
            // By X position: B0 gets 2.0 and 2.2, S1 gets 1.0 and 0.5, and S2 (in G2) gets 4 and
            // 3.
            var values = new[] { 2.0, 2.2, 1.0, 0.5, 4, 3 };
            var g2 = _b.AddGroup("G2");
            var b0 = _b.AddSample("B0", SampleType.Control, 2, dilution: 1);
            _b.AddSample("S1", SampleType.Unknown, 2, dilution: 1);
            _b.AddSample("S2", SampleType.Unknown, 2, dilution: 1, groups: g2);
            // The B0 replicate is taken from B0's first well, because the normalization step
            // refers to a replicate.
            return (Reads.Filter(_b, "M", (w, l) => values[w.WellLocationX], 450), _b.WellsOf(b0).First().Replicate, g2);
        }

        [Fact]
        public void NormalizationGivesPercentOfB0OrOfTheGroupMaximumAsRatioOrInhibition()
        {
            var (source, b0, g2) = NormalizationSamples();
            var values = source.Item.ResultData.Select(r => r.Value.Value).ToList();
            foreach (var useMax in new[] { false, true })
            {
                foreach (var ratio in new[] { true, false })
                {
                    var n = _b.Run(new Normalization(), new NormalizationStep { IsRatio = ratio, UseMaxValue = useMax, B0 = b0, SampleGroups = { _b.Group, g2 } }, source);

                    // The reference is the B0 average of 2.1. With `UseMaxValue`, the G2 wells
                    // (indexes 4 and 5) use S2's average of 3.5 instead. In group 1, 2.1 is
                    // already above S1's average of 0.75, so it stays the reference.
                    var reference = values.Select((v, i) => useMax && i >= 4 ? 3.5 : 2.1);
                    // Ratio gives 100·v/r and inhibition gives 100 − 100·v/r. For example, S2's 4
                    // with the maximum reference gives 114.29 or −14.29, and against B0 it gives
                    // 190.48.
                    var expected = values.Zip(reference, (v, r) => ratio ? 100 * v / r : 100 - 100 * v / r);
                    Assert.Empty(n.Errors);
                    // Rounding to nine decimals absorbs floating-point differences between the two
                    // computations.
                    Assert.Equal(expected.Select(v => Math.Round(v, 9)), n.Item.ResultData.Select(r => Math.Round(r.Value.Value, 9)));
                }
            }
        }

        [Fact]
        public void NormalizationReportsAMissingTargetGroupOrB0()
        {
            var (source, b0, g2) = NormalizationSamples();

            // One run has no target groups and the other has no B0. Each must report exactly one
            // error, and the run without B0 yields no rows.
            var noGroup = _b.Run(new Normalization(), new NormalizationStep { IsRatio = true, B0 = b0 }, source);
            var noB0 = _b.Run(new Normalization(), new NormalizationStep { IsRatio = true, SampleGroups = { g2 } }, source);

            Assert.Equal(Res.NoTargetGroupDefined, noGroup.Errors.Single().Message);
            Assert.Equal(Res.NormalizationSampleMissing, noB0.Errors.Single().Message);
            Assert.Empty(noB0.Item.ResultData);
        }

        private static string Chart(Graph graph)
        {
            // Each chart point becomes "series|x|y", in the order the graph produced them.
            return string.Join("; ", graph.Data.Data.Select(d => $"{d.SeriesName}|{d.XValue}|{d.YValue}"));
        }

        [Fact]
        public void GraphGivesEndpointAndKineticChartDataOfTheSelectedWells()
        {
            _b.AddSample("S1", SampleType.Unknown, 2, dilution: 1);
            _b.AddSample("S2", SampleType.Unknown, 2, dilution: 1);
            var wells = _b.Plate.Wells;
            // S1 occupies A1–A2 and S2 occupies A3–A4. At 450 nm a well reads X + 1, and at 620 nm
            // it reads X + 10.
            var endpoint = Reads.Filter(_b, "M", (w, l) => l == 450 ? w.WellLocationX + 1 : w.WellLocationX + 10, 450, 620);
            // The kinetic value is X + 10·i over three iterations, so A1 gives 0, 10, 20 and A4
            // gives 3, 13, 23.
            var kinetic = Reads.Kinetic(_b, "K", (w, i) => w.WellLocationX + 10 * i, 3);

            // Wells 1 and 2 are S1 A2 and S2 A3. Without a wavelength, each well contributes one
            // point per measured wavelength, and the series is named after the wavelength.
            var both = _b.Run(new Graph(), new GraphStep { Wells = { wells[1], wells[2] } }, endpoint);
            var one = _b.Run(new Graph(), new GraphStep { Wells = { wells[1], wells[2] }, ExcitationWavelength = 620 }, endpoint);
            // For kinetic data the series is named after the well, and x is the iteration. The
            // points come out grouped by iteration.
            var overTime = _b.Run(new Graph(), new GraphStep { Wells = { wells[0], wells[3] } }, kinetic);

            Assert.Equal(GraphCalculationType.EndPoint, both.Data.GraphType);
            Assert.Equal("450nm|S1 A2|2; 620nm|S1 A2|11; 450nm|S2 A3|3; 620nm|S2 A3|12", Chart(both));
            Assert.Equal("620nm|S1 A2|11; 620nm|S2 A3|12", Chart(one));
            Assert.Equal(GraphCalculationType.Kinetic, overTime.Data.GraphType);
            Assert.Equal("S1 A1|0|0; S2 A4|0|3; S1 A1|1|10; S2 A4|1|13; S1 A1|2|20; S2 A4|2|23", Chart(overTime));
            Assert.Empty(overTime.Errors);
            // The graph puts its output in `Data`, not in the result rows.
            Assert.Empty(overTime.Item.ResultData);
        }

        [Fact]
        public void GraphCalculationValidatorReportsWellAndWavelengthMistakes()
        {
            _b.AddSample("S1", SampleType.Unknown, 2, dilution: 1);
            // The next well is left without a sample, for the "well must have sample" case.
            var empty = _b.NextWell();
            var m = Reads.Filter(_b, "M", (w, l) => 1, 450);
            // The cases are: no well selected, a well without a sample, a new `Well` object that
            // shares A1's replicate but is not on the plate, and a wavelength of 620 that was
            // never measured.
            var cases = new (GraphStep Step, string Message)[]
            {
                (new GraphStep(), Res.GraphWellMustBeSelected),
                (new GraphStep { Wells = { empty } }, Res.GraphWellMustHaveSample),
                (new GraphStep { Wells = { new Well { Replicate = _b.Plate.Wells[0].Replicate } } }, Res.GraphWellNotFound),
                (new GraphStep { Wells = { _b.Plate.Wells[0] }, ExcitationWavelength = 620 }, Res.GraphInvalidWavelength)
            };
            foreach (var c in cases)
            {
                var graph = _b.Run(new Graph(), c.Step, m);

                // Each mistake yields exactly one warning, not an error, and no chart data.
                Assert.Equal(c.Message, graph.Errors.Single().Message);
                Assert.Equal(Severity.Warning, graph.Errors.Single().Severity);
                Assert.Empty(graph.Data.Data);
            }
        }
    }
}
