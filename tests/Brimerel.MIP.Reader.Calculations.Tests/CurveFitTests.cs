/*
 * Tests the standard curve and dose response calculations from start to end. Each test builds a
 * Bench, adds standards and unknowns, and runs a raw measurement at 450 nm whose signal comes from
 * a known function of concentration. The curve step then runs on that measurement, and the tests
 * check the equations, R², averaged standards, concentrations of the unknowns, extrapolation and
 * error messages. The private Run helper puts replicate 1 of each standard at f(c) - Spread and
 * replicate 2 at f(c) + Spread, so each average is exactly f(c). Known maps a curve name to the
 * function that the expected equation strings describe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Xunit;
using Text = Brimerel.MIP.Reader.Calculations.Resources.Calculations;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    public class CurveFitTests
    {
        /// <summary>
        /// Each replicate is offset by ±0.01, so the mean of the two is f(c) and their sample SD is
        /// sqrt(2·0.01²/(2-1)) = 0.01·√2.
        /// </summary>
        private const double Spread = 0.01;
        /// <summary>
        /// Doubling concentrations from 1 to 32. The unknowns 3 and 12 lie inside this range; 0.5
        /// and 64 lie outside it.
        /// </summary>
        private static readonly double[] Standards = { 1, 2, 4, 8, 16, 32 };

        [Fact]
        public void StandardCurveAveragesTheStandardsFitsThemAndInterpolatesTheUnknowns()
        {
            // Four linear standards with two replicates each, and the unknowns 3, 6, 0.5 and 12;
            // only 3 and 6 lie within the standards' range of 1 to 8.
            var run = Run(new StandardCurveStep { FitType = CurveFitTypes.Linear }, c => 0.1 + 0.25 * c, new double[] { 1, 2, 4, 8 }, 3, 6, 0.5, 12);
            var curve = run.Curve;
            var group = run.Bench.Group.Id;

            Assert.Empty(curve.Errors);
            var fit = curve.CurveFits[group];
            Assert.Equal("y = 0.1 + 0.25·x", fit.EquationString);
            Assert.Equal("y = a + b·x", fit.GenericEquationString);
            Assert.Equal("0.25", fit.GenericEquationCoefficients["b"]);
            // The replicates miss the line by ±Spread, so an R² of 1 to 12 places holds only when
            // it is scored on the averaged standards, which lie exactly on the line.
            Assert.Equal(1, fit.RSquared, 12);

            var averages = curve.StandardRows[group].OfType<CurveFitAverageRow>().ToList();
            // The averages are 0.1 + 0.25·c for c = 1, 2, 4 and 8: 0.35, 0.6, 1.1 and 2.1.
            Assert.Equal(new[] { 0.35, 0.6, 1.1, 2.1 }, averages.Select(r => Math.Round(r.AVG, 12)));
            Assert.All(averages, r => Assert.Equal(Spread * Math.Sqrt(2), r.SD, 12));
            // CV is 100·SD/AVG; for the lowest standard this is 100·0.01414/0.35 ≈ 4.04.
            Assert.Equal(100 * Spread * Math.Sqrt(2) / 0.35, averages[0].CV, 9);
            // Reading each average back through the fit gives its nominal concentration.
            Assert.Equal(new[] { 1.0, 2, 4, 8 }, averages.Select(r => Math.Round(r.FittedConcentration, 9)));
            var points = curve.StandardRows[group].Where(r => r.RowType == CurveFitRowType.StandardCurvePoint).ToList();
            // There are 4 standards with 2 replicates each.
            Assert.Equal(8, points.Count);
            // Each point holds the concentration read back from its own replicate. S2 replicate 1
            // measured 0.6 - 0.01 = 0.59, and (0.59 - 0.1)/0.25 = 1.96; S4 replicate 2 measured
            // 1.11, which gives 4.04.
            Assert.Equal(2 - 0.04, points.Single(r => r.Sample.Name == "S2" && r.ReplicateString == "1").Value.Value, 9);
            Assert.Equal(4 + 0.04, points.Single(r => r.Sample.Name == "S4" && r.ReplicateString == "2").Value.Value, 9);

            var graph = (GraphData)curve.GraphData[group];
            // Row 0 of the curve holds x and row 1 holds y. The curve runs from the lowest
            // standard (1, 0.35) to the point (8, 2.1) at column 150.
            Assert.Equal(new[] { 1, 0.35, 8, 2.1 }, new[] { graph.InterpolationCurve[0, 0], graph.InterpolationCurve[1, 0], graph.InterpolationCurve[0, 150], graph.InterpolationCurve[1, 150] }.Select(v => Math.Round(v, 12)));
            Assert.Null(graph.ExtrapolationCurve);

            // An unknown at 3 measures 0.85 exactly, and (0.85 - 0.1)/0.25 = 3.
            Assert.Equal(new[] { 3.0, 3.0 }, Values(curve, run.Unknowns[3]).Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 6.0, 6.0 }, Values(curve, run.Unknowns[6]).Select(v => Math.Round(v, 9)));
            // Without Extrapolate, unknowns outside 1 to 8 get NaN.
            Assert.All(Values(curve, run.Unknowns[0.5]).Concat(Values(curve, run.Unknowns[12])), v => Assert.True(double.IsNaN(v)));
            var targets = curve.TargetRows[group];
            // 16 equals the number of wells on the bench: eight samples with two replicates each.
            Assert.Equal(16, targets.Count);
            Assert.All(targets, r => Assert.Equal(CurveFitRowType.Fitted, r.RowType));
            Assert.Equal(6, targets.Single(r => r.Sample == run.Unknowns[6] && r.ReplicateString == "2").Value.Value, 9);
        }

        [Theory]
        [InlineData("origin", CurveFitTypes.Linear, ScaleType.Linear, ScaleType.Linear, "y = 0 + 0.25·x", double.NaN)]
        [InlineData("logx", CurveFitTypes.Linear, ScaleType.Log, ScaleType.Linear, "y = 0.1 + 0.5·log(x)", 1)]
        [InlineData("logy", CurveFitTypes.Linear, ScaleType.Linear, ScaleType.Log, "log(y) = -1 + 0.05·x", 1)]
        [InlineData("quad", CurveFitTypes.PolynomialQuadratic, ScaleType.Linear, ScaleType.Linear, "y = 0.1 + 0.2·x + 0.01·x^2", 1)]
        [InlineData("cubic", CurveFitTypes.PolynomialCubic, ScaleType.Linear, ScaleType.Linear, "y = 0.1 + 0.2·x + 0.01·x^2 + 0.001·x^3", 1)]
        [InlineData("quartic", CurveFitTypes.PolynomialQuartic, ScaleType.Linear, ScaleType.Linear, "y = 0.1 + 0.2·x + 0.01·x^2 + 0.001·x^3 + 0.0001·x^4", 1)]
        [InlineData("loglog", CurveFitTypes.PolynomialQuadratic, ScaleType.Log, ScaleType.Log, "log(y) = 0.1 + 0.2·log(x) + 0.3·log(x)^2", 1)]
        [InlineData("4pl", CurveFitTypes.FourParameterLogistic, ScaleType.Log, ScaleType.Linear, "y = 2 + (0.1 - 2)/(1 + (x/5)^1.5)", 1)]
        [InlineData("4pldown", CurveFitTypes.FourParameterLogistic, ScaleType.Linear, ScaleType.Linear, "y = 2 + (0.1 - 2)/(1 + (x/5)^-1.5)", 1)]
        [InlineData("4pllogy", CurveFitTypes.FourParameterLogistic, ScaleType.Linear, ScaleType.Log, "log(y) = 2 + (0.1 - 2)/(1 + (x/5)^1.5)", 1)]
        [InlineData("5pl", CurveFitTypes.FiveParameterLogistic, ScaleType.Linear, ScaleType.Linear, "y = 2 + (0.1 - 2)/(1 + (x/5)^1.5)^0.7", 1)]
        [InlineData("4pl", CurveFitTypes.CustomLogisticWithLimits, ScaleType.Linear, ScaleType.Linear, "y = 2 + (0.1 - 2)/(1 + (x/5)^1.5)", 1, 0.1, 2.0)]
        [InlineData("4pl", CurveFitTypes.CustomLogisticWithLimits, ScaleType.Linear, ScaleType.Linear, "y = 2 + (0.1 - 2)/(1 + (x/5)^1.5)", 1, 0.1)]
        [InlineData("4pldown", CurveFitTypes.CustomLogisticWithLimits, ScaleType.Linear, ScaleType.Linear, "y = 2 + (0.1 - 2)/(1 + (x/5)^-1.5)", 1, double.NaN, 2.0)]
        [InlineData("lin", CurveFitTypes.SplineCubic, ScaleType.Linear, ScaleType.Linear, null, double.NaN)]
        [InlineData("logx", CurveFitTypes.SplineCubic, ScaleType.Log, ScaleType.Linear, null, double.NaN)]
        [InlineData("logy", CurveFitTypes.SplineLinear, ScaleType.Linear, ScaleType.Log, null, double.NaN)]
        public void EachFitTypeRecoversAKnownCurve(string curve, CurveFitTypes type, ScaleType x, ScaleType y, string equation, double r2, double lower = double.NaN, double upper = double.NaN)
        {
            // A limit is fixed only when a value for it is given; the "origin" case also turns on
            // ForceThroughOrigin.
            var step = new StandardCurveStep { FitType = type, XAxisTransformation = x, YAxisTransformation = y, ForceThroughOrigin = curve == "origin", HasFixedLowerLimit = !double.IsNaN(lower), FixedLowerLimitValue = lower, HasFixedUpperLimit = !double.IsNaN(upper), FixedUpperLimitValue = upper };
            var run = Run(step, Known(curve), Standards, 3, 12, 0.5, 64);

            Assert.Empty(run.Curve.Errors);
            var fit = run.Curve.CurveFits[run.Bench.Group.Id];
            // The spline cases expect the text for no equation and an R² of NaN, as does the fit
            // forced through the origin.
            Assert.Equal(equation ?? Text.CurveFitNoEquation, fit.EquationString);
            Assert.Equal(r2, fit.RSquared, 6);
            // The logistic fits are iterative, so they get 1e-3; the others must match to 1e-9.
            // Both tolerances are four times as wide at 12.
            var tolerance = type.ToString().Contains("Logistic") ? 1e-3 : 1e-9;
            Assert.All(Values(run.Curve, run.Unknowns[3]), v => Assert.Equal(3, v, tolerance));
            Assert.All(Values(run.Curve, run.Unknowns[12]), v => Assert.Equal(12, v, tolerance * 4));
            // 0.5 and 64 lie outside the standards' range of 1 to 32 and get NaN.
            Assert.All(Values(run.Curve, run.Unknowns[0.5]).Concat(Values(run.Curve, run.Unknowns[64])), v => Assert.True(double.IsNaN(v)));
        }

        [Fact]
        public void LinearSplineInterpolatesBetweenTheAveragedStandards()
        {
            // Quadratic signal 0.1 + 0.2c + 0.01c² at 1, 2, 4 and 8, joined by straight lines, so
            // the unknowns land a little off their true concentrations.
            var run = Run(new StandardCurveStep { FitType = CurveFitTypes.SplineLinear }, Known("quad"), new double[] { 1, 2, 4, 8 }, 3, 6);

            // The signal at 3 is 0.79, and the chord from (2, 0.54) to (4, 1.06) rises 0.26 per
            // unit, so 2 + 0.25/0.26 ≈ 2.96.
            Assert.Equal(2 + (0.79 - 0.54) / 0.26, Values(run.Curve, run.Unknowns[3]).First(), 9);
            // The signal at 6 is 1.66, and the chord from (4, 1.06) to (8, 2.34) rises 0.32 per
            // unit, so 4 + 0.6/0.32 = 5.875.
            Assert.Equal(4 + (1.66 - 1.06) / 0.32, Values(run.Curve, run.Unknowns[6]).First(), 9);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CustomLogisticFixesItsLimitsToTheLowestAndHighestAveragedStandard(bool withAutoLimits)
        {
            var step = new StandardCurveStep { FitType = withAutoLimits ? CurveFitTypes.CustomLogisticWithLimits : CurveFitTypes.CustomLogistic, HasFixedLowerLimit = withAutoLimits, IsFixedLowerLimitAuto = true, HasFixedUpperLimit = withAutoLimits, IsFixedUpperLimitAuto = true };
            // Standards from 0.001 to 1e5 bring the averages close to both of the curve's
            // plateaus, 0.1 and 2.
            var run = Run(step, Known("4pl"), new[] { 0.001, 0.1, 1, 5, 25, 250, 1e5 }, 3, 12);

            var fit = run.Curve.CurveFits[run.Bench.Group.Id];
            var averages = run.Curve.StandardRows[run.Bench.Group.Id].OfType<CurveFitAverageRow>().Select(r => r.AVG).ToList();
            // With or without the auto-limit flags, coefficient 0 is expected to be exactly the
            // lowest average and coefficient 3 exactly the highest.
            Assert.Equal(averages.Min(), fit.Coefficients[0]);
            Assert.Equal(averages.Max(), fit.Coefficients[3]);
            Assert.Equal(3, Values(run.Curve, run.Unknowns[3]).First(), 1e-3);
            Assert.Equal(12, Values(run.Curve, run.Unknowns[12]).First(), 4e-3);
        }

        [Theory]
        [InlineData("lin", ScaleType.Linear)]
        [InlineData("logx", ScaleType.Log)]
        public void ExtrapolationInterpolatesOutsideTheStandardsAndMarksOnlyThoseRows(string curve, ScaleType x)
        {
            // The unknowns 0.5 and 64 lie outside the standards' range of 1 to 32; with
            // Extrapolate they still get their exact concentrations.
            var run = Run(new StandardCurveStep { FitType = CurveFitTypes.Linear, XAxisTransformation = x, Extrapolate = true }, Known(curve), Standards, 0.5, 3, 64);

            foreach (var c in new[] { 0.5, 3, 64 })
            {
                var rows = run.Curve.TargetRows[run.Bench.Group.Id].Where(r => r.Sample == run.Unknowns[c]).ToList();
                Assert.All(rows, r => Assert.Equal(c, r.Value.Value, 9));
                // Only the rows outside the standards' range are marked as extrapolated.
                Assert.All(rows, r => Assert.Equal(c != 3, r.IsExtrapolated));
            }

            var graph = ((GraphData)run.Curve.GraphData[run.Bench.Group.Id]).ExtrapolationCurve;
            // The extrapolation curve spans the unknowns, from x = 0.5 to x = 64.
            Assert.Equal(0.5, graph[0, 0], 9);
            Assert.Equal(64, graph[0, graph.GetLength(1) - 1], 9);
        }

        [Theory]
        [InlineData("too few standards", nameof(Text.CurveFitTooFewStandards))]
        [InlineData("equal concentrations", nameof(Text.CurveFitTooFewStandards))]
        [InlineData("log of zero concentration", nameof(Text.CurveFitLogarithmicXNegative))]
        [InlineData("log of zero signal", nameof(Text.CurveFitLogarithmicYNegative))]
        [InlineData("low R²", nameof(Text.CurveFitLowR2))]
        [InlineData("multiple roots", nameof(Text.CurveFitMultipleRoots))]
        [InlineData("flat five-parameter curve", nameof(Text.CurveFitMultipleRoots))]
        [InlineData("negative concentration", nameof(Text.CurveFitInvalidInputData))]
        [InlineData("lower limit above upper", nameof(Text.CurveFitCustomLogisticLimitsImpossible))]
        public void AFitThatCannotBeUsedGivesItsMessageAndNoConcentrations(string problem, string message)
        {
            var step = new StandardCurveStep { FitType = CurveFitTypes.Linear };
            var standards = new double[] { 1, 2, 4 };
            Func<double, double> signal = Known("lin");
            switch (problem)
            {
                // Three standards are not enough for the four coefficients of a cubic.
                case "too few standards": step.FitType = CurveFitTypes.PolynomialCubic; break;
                // Three standards with the same concentration leave a single distinct x value.
                case "equal concentrations": standards = new double[] { 2, 2, 2 }; break;
                case "log of zero concentration": standards = new double[] { 0, 2, 4 }; step.XAxisTransformation = ScaleType.Log; break;
                // At c = 1 the replicates measure -0.01 and +0.01, whose average 0 has no
                // logarithm.
                case "log of zero signal": signal = c => c - 1; step.YAxisTransformation = ScaleType.Log; break;
                // c % 2 gives 1, 0, 1, 0, 1, which has no linear trend.
                case "low R²": standards = new double[] { 1, 2, 3, 4, 5 }; signal = c => c % 2; break;
                // The unknown at 3 measures 1, which the parabola (c - 4)² also reaches at 5, so
                // there are two concentrations for one signal.
                case "multiple roots": standards = new double[] { 1, 2, 3, 4, 5, 6 }; signal = c => (c - 4) * (c - 4); step.FitType = CurveFitTypes.PolynomialQuadratic; break;
                // A constant signal of 1 fits every concentration equally well, which is expected
                // to give the message for multiple roots.
                case "flat five-parameter curve": standards = new double[] { 1, 2, 4, 8 }; signal = c => 1; step.FitType = CurveFitTypes.FiveParameterLogistic; break;
                case "negative concentration": standards = new double[] { -1, 2, 4, 8 }; step.FitType = CurveFitTypes.FourParameterLogistic; break;
                // A lower limit of 3 above an upper limit of 2.
                default: step.FitType = CurveFitTypes.CustomLogisticWithLimits; step.HasFixedLowerLimit = step.HasFixedUpperLimit = true; step.FixedLowerLimitValue = 3; step.FixedUpperLimitValue = 2; break;
            }

            var run = Run(step, signal, standards, 3);

            var error = Assert.Single(run.Curve.Errors, e => e.Message == Text.ResourceManager.GetString(message));
            // The error about the limits belongs to no group and carries Guid.Empty; every other
            // error names the group.
            Assert.Equal(problem.StartsWith("lower") ? Guid.Empty : run.Bench.Group.Id, error.SampleGroup);
            Assert.All(Values(run.Curve, run.Unknowns[3]), v => Assert.True(double.IsNaN(v)));
            // Graph data is expected only when a fit was made but could not be used for reading
            // concentrations: low R² and multiple roots.
            Assert.Equal(problem == "low R²" || problem == "multiple roots", run.Curve.GraphData.ContainsKey(run.Bench.Group.Id));
            Assert.Equal(run.Curve.Errors.Count, run.Curve.CurveFitErrors.Sum(g => g.Value.Count));
            Assert.Equal(run.Curve.Errors.Count, run.Curve.CurveFitErrors.Sum(g => g.Value.Count));
        }

        [Fact]
        public void AStandardWithoutConcentrationFailsOnlyTheFitOfItsGroup()
        {
            var bench = new Bench();
            var second = bench.AddGroup("Group 2");
            // The sample without a concentration goes into the default group only, so only the fit
            // of that group should fail.
            var missing = bench.AddSample("S?", SampleType.Standard, concentration: null);
            var truth = new Dictionary<Sample, double>();
            var unknowns = new List<Sample>();
            foreach (var group in new[] { bench.Group, second })
            {
                foreach (var c in new double[] { 1, 2, 4 })
                {
                    truth[bench.AddSample("S" + c, SampleType.Standard, concentration: c, groups: group)] = c;
                }

                unknowns.Add(bench.AddSample("U" + group.Name, SampleType.Unknown, dilution: 1, groups: group));
                truth[unknowns.Last()] = 3;
            }

            // The sample without a concentration gets an arbitrary 0.5; every other well measures
            // 0.1 + 0.25·c, with c = 3 for the unknowns.
            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = bench.Results(w => w.GetFirstSample() == missing ? 0.5 : 0.1 + 0.25 * truth[w.GetFirstSample()], 450) }, MeasurementTests.Filters(450));
            var curve = bench.Run(new StandardCurve(), new StandardCurveStep { FitType = CurveFitTypes.Linear, SampleGroups = { bench.Group, second } }, raw);

            var error = Assert.Single(curve.Errors);
            Assert.Equal(Text.CurveFitInvalidInputData, error.Message);
            Assert.Equal(bench.Group.Id, error.SampleGroup);
            Assert.All(Values(curve, unknowns[0]), v => Assert.True(double.IsNaN(v)));
            // The second group's unknown measures 0.85 and still reads back as 3.
            Assert.All(Values(curve, unknowns[1]), v => Assert.Equal(3, v, 9));
        }

        [Fact]
        public void AFitRejectsInputItCannotTransform()
        {
            Func<double[], double[], ScaleType, ScaleType, CurveFitError[]> check = (x, y, tx, ty) =>
            {
                var fit = new LinearRegressionFit(x, y) { XAxisTransformation = tx, YAxisTransformation = ty };
                Assert.False(fit.FitIt());
                Assert.False(fit.State.IsInputValid);
                return fit.State.Errors.ToArray();
            };
            var lin = ScaleType.Linear;

            // A single point is too few; two distinct points, as in the valid case below, are
            // enough.
            Assert.Equal(new[] { CurveFitError.NotEnoughDataPoints }, check(new[] { 1.0 }, new[] { 1.0 }, lin, lin));
            Assert.Equal(new[] { CurveFitError.AllSampleConcentraionsAreTheSame }, check(new[] { 1.0, 1, 2 }, new[] { 1.0, 2, 3 }, lin, lin));
            Assert.Equal(new[] { CurveFitError.InvalidArgument }, check(new[] { 1.0, 2 }, new[] { 1.0, double.NaN }, lin, lin));
            Assert.Equal(new[] { CurveFitError.LogarithmicXNegative }, check(new[] { 0.0, 2 }, new[] { 1.0, 2 }, ScaleType.Log, lin));
            Assert.Equal(new[] { CurveFitError.ReciprocalXZero }, check(new[] { 0.0, 2 }, new[] { 1.0, 2 }, ScaleType.Inverse, lin));
            Assert.Equal(new[] { CurveFitError.LogarithmicYNegative }, check(new[] { 1.0, 2 }, new[] { -1.0, 2 }, lin, ScaleType.Log));
            Assert.Equal(new[] { CurveFitError.ReciprocalYZero }, check(new[] { 1.0, 2 }, new[] { 0.0, 2 }, lin, ScaleType.Inverse));
            var valid = new LinearRegressionFit(new[] { 1.0, 2 }, new[] { 2.0, 4 }) { YAxisTransformation = ScaleType.Inverse };
            Assert.True(valid.FitIt());
            Assert.True(valid.State.IsInputValid);
            // y = 1/0.375 gives 1/y = 0.375, and (0.75 - 0.375)/0.25 = 1.5.
            Assert.Equal(1.5, valid.GetXGivenY(1 / 0.375), 9);
        }

        [Fact]
        public void ASavedCurveIsFittedInsteadOfStandardsAndTheUnknownsAreInterpolatedOnIt()
        {
            // The same ±Spread points that the standards give in the first test, now taken from a
            // saved curve.
            var points = new double[] { 1, 2, 4, 8 }.SelectMany(c => new[] { -Spread, Spread }.Select(d => new CurvePoint { XValue = c, YValue = 0.1 + 0.25 * c + d, Name = "P" + c })).ToList();
            var step = new StandardCurveStep { FitType = CurveFitTypes.Linear, UseSavedCurve = true, SavedCurve = new Curve { CurvePoints = points } };
            // No standards are placed on the plate, so the fit can come only from the saved curve.
            var run = Run(step, c => 0.1 + 0.25 * c, new double[0], 3, 6);

            Assert.Empty(run.Curve.Errors);
            Assert.Equal("y = 0.1 + 0.25·x", run.Curve.CurveFits[run.Bench.Group.Id].EquationString);
            Assert.Equal(new[] { 0.35, 0.6, 1.1, 2.1 }, run.Curve.StandardRows[run.Bench.Group.Id].OfType<CurveFitAverageRow>().Select(r => Math.Round(r.AVG, 12)));
            // Only the unknowns have wells, so the result data holds just their four rows: 3, 3, 6
            // and 6.
            Assert.Equal(new[] { 3.0, 3, 6, 6 }, run.Curve.Item.ResultData.Select(r => Math.Round(r.Value.Value, 9)));

            // UseSavedCurve without a SavedCurve must give the message that the saved curve is
            // missing.
            var missing = Run(new StandardCurveStep { FitType = CurveFitTypes.Linear, UseSavedCurve = true }, c => c, new double[0], 3);
            Assert.Equal(Text.CurveFitSavedCurveMissing, Assert.Single(missing.Curve.Errors).Message);
        }

        [Theory]
        [InlineData(null, 20)]
        [InlineData(true, 80)]
        [InlineData(false, 20)]
        public void DoseResponseGivesTheDoseOfEachEnabledEDValueOnNormalizedData(bool? isRatio, double ed20Signal)
        {
            var bench = new Bench();
            // B0 is added first, so it takes well 0, which normalizationStep uses below as the B0
            // replicate.
            var signal = new Dictionary<Sample, double> { [bench.AddSample("B0", SampleType.Control, dilution: 1)] = 2.0 };
            foreach (var dose in Standards)
            {
                // A falling 4PL signal from 2 down to 0.1, with its midpoint at 5 and a slope of
                // 1.5.
                signal[bench.AddSample("D" + dose, SampleType.Standard, concentration: dose)] = 0.1 + 1.9 / (1 + Math.Pow(dose / 5, 1.5));
            }

            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = bench.Results(w => signal[w.GetFirstSample()], 450) }, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } });
            var normalizationStep = new NormalizationStep { B0 = bench.Plate.Wells[0].Replicate, SampleGroups = { bench.Group } };
            // A null isRatio leaves IsRatio at its default, which is expected to behave like
            // false.
            if (isRatio.HasValue)
            {
                normalizationStep.IsRatio = isRatio;
            }

            var normalized = bench.Run(new Normalization(), normalizationStep, raw);
            var ed50 = new EDValue { Enabled = true, Value = 50 };
            var ed20 = new EDValue { Enabled = true, Value = 20 };
            // The disabled ED80 must give no row; the rows follow the order of the enabled values,
            // ED50 and then ED20.
            var step = new DoseResponseStep { FitType = CurveFitTypes.FourParameterLogistic, SampleGroups = { bench.Group }, EDValues = { ed50, ed20, new EDValue { Enabled = false, Value = 80 } } };
            var doseResponse = bench.Run(new DoseResponse(), step, normalized);

            Assert.Empty(normalized.Errors);
            Assert.Empty(doseResponse.Errors);
            var rows = doseResponse.TargetRows[bench.Group.Id];
            Assert.Equal(rows, doseResponse.Item.ResultData.OfType<DoseResponseResultRow>());
            Assert.Equal(new[] { ed50.Id, ed20.Id }, rows.Select(r => r.EDLevelId));
            Assert.Equal(new[] { 50.0, 20 }, rows.Select(r => r.EDLevel));
            // ED50 reports 50 in every case; ED20 reports 80 when IsRatio is true and 20
            // otherwise.
            Assert.Equal(new[] { 50.0, ed20Signal }, rows.Select(r => r.FittedEDSignal));
            Assert.All(rows, r => Assert.Equal(bench.Group.Id, r.SampleGroup));
            // As a percent of B0 (2.0), the signal is 5 + 95/(1 + (d/5)^1.5); setting it to 50
            // gives d = 5·(95/45 - 1)^(1/1.5).
            Assert.Equal(5 * Math.Pow(95.0 / 45 - 1, 1 / 1.5), rows[0].Value.Value, 1e-3);
            // The ED20 dose is where that percent curve reaches 80, which gives 95/75 - 1; the
            // dose is the same whatever IsRatio is.
            Assert.Equal(5 * Math.Pow(95.0 / 75 - 1, 1 / 1.5), rows[1].Value.Value, 1e-3);
        }

        [Theory]
        [InlineData(nameof(Text.DoseResponseLowR2))]
        [InlineData(nameof(Text.DoseResponseMultipleRoots))]
        public void DoseResponseGivesItsOwnMessageForTheGroupOfALowR2OrMultipleRoots(string message)
        {
            var bench = new Bench();
            var b0 = bench.AddSample("B0", SampleType.Control, dilution: 1);
            // ToList forces the lazy Select to run, which is what adds the standards to the bench.
            Standards.Select(d => bench.AddSample("D" + d, SampleType.Standard, concentration: d)).ToList();
            // For the Roots case every well measures 2.0, which is flat. Otherwise the standards
            // measure 1 + c % 3, which is 2, 3, 2, 3, 2, 3 for 1 to 32 and scatters too much for a
            // good R².
            Func<Sample, double> signal = s => s == b0 || message.EndsWith("Roots") ? 2.0 : 1.0 + s.Concentration.Value % 3;
            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = bench.Results(w => signal(w.GetFirstSample()), 450) }, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } });
            var normalized = bench.Run(new Normalization(), new NormalizationStep { B0 = bench.Plate.Wells[0].Replicate, SampleGroups = { bench.Group } }, raw);
            var doseResponse = bench.Run(new DoseResponse(), new DoseResponseStep { FitType = CurveFitTypes.FourParameterLogistic, SampleGroups = { bench.Group }, EDValues = { new EDValue { Enabled = true, Value = 50 } } }, normalized);

            var error = Assert.Single(doseResponse.Errors, e => e.Message == Text.ResourceManager.GetString(message));
            Assert.Equal(bench.Group.Id, error.SampleGroup);
            Assert.Empty(doseResponse.Item.ResultData.OfType<DoseResponseResultRow>());
        }

        /// <summary>
        /// Each function is exactly the curve that the matching theory row's equation describes;
        /// any name not listed, such as "lin", gives 0.1 + 0.25c.
        /// </summary>
        private static Func<double, double> Known(string curve)
        {
            switch (curve)
            {
                case "origin": return c => 0.25 * c;
                case "logx": return c => 0.1 + 0.5 * Math.Log10(c);
                case "logy": return c => Math.Pow(10, -1 + 0.05 * c);
                case "quad": return c => 0.1 + 0.2 * c + 0.01 * c * c;
                case "cubic": return c => 0.1 + 0.2 * c + 0.01 * c * c + 0.001 * c * c * c;
                case "quartic": return c => 0.1 + 0.2 * c + 0.01 * c * c + 0.001 * c * c * c + 0.0001 * c * c * c * c;
                case "loglog": return c => Math.Pow(10, 0.1 + 0.2 * Math.Log10(c) + 0.3 * Math.Log10(c) * Math.Log10(c));
                case "4pl": return c => 2 + (0.1 - 2) / (1 + Math.Pow(c / 5, 1.5));
                // The same curve as the theory's equation with a negative slope: 2 - 1.9u/(1+u)
                // and 0.1 + 1.9/(1+u) both equal (2 + 0.1u)/(1+u), where u = (c/5)^1.5.
                case "4pldown": return c => 0.1 + (2 - 0.1) / (1 + Math.Pow(c / 5, 1.5));
                // log10 of this signal is the "4pl" curve, which matches the log(y) equation.
                case "4pllogy": return c => Math.Pow(10, Known("4pl")(c));
                case "5pl": return c => 2 + (0.1 - 2) / Math.Pow(1 + Math.Pow(c / 5, 1.5), 0.7);
                default: return c => 0.1 + 0.25 * c;
            }
        }

        /// <summary>
        /// Raw measurement and standard curve over standards (replicate 1 at f(c) - Spread, replicate 2 at f(c) + Spread) and unknowns at f(c)
        /// </summary>
        private static (StandardCurve Curve, Bench Bench, Dictionary<double, Sample> Unknowns) Run(StandardCurveStep step, Func<double, double> signal, double[] standards, params double[] unknowns)
        {
            var bench = new Bench();
            step.SampleGroups.Add(bench.Group);
            // The standards are added before the unknowns, so they take the first wells. The
            // dictionary is keyed by Sample, so repeated concentrations such as {2, 2, 2} are
            // allowed.
            var truth = standards.ToDictionary(c => bench.AddSample("S" + c, SampleType.Standard, concentration: c), c => c);
            // Keyed by concentration: two unknowns with the same concentration would make
            // ToDictionary throw.
            var samples = unknowns.ToDictionary(c => c, c => bench.AddSample("U" + c, SampleType.Unknown, dilution: 1));
            Func<Well, double> value = w =>
            {
                var sample = w.GetFirstSample();
                // Standards are offset by Spread according to replicate name; unknowns get the
                // exact signal at their own concentration.
                return sample.SampleType == SampleType.Standard ? signal(truth[sample]) + (w.Replicate.Name == "1" ? -Spread : Spread) : signal(samples.Single(s => s.Value == sample).Key);
            };
            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = bench.Results(value, 450) }, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } });
            return (bench.Run(new StandardCurve(), step, raw), bench, samples);
        }

        private static IEnumerable<double> Values(CalculationBase calculation, Sample sample)
        {
            // Returns the values of the sample's rows in the order of the result data.
            return calculation.Item.ResultData.Where(r => r.Sample == sample).Select(r => r.Value.Value).ToList();
        }
    }
}
