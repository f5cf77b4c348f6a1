/*
 * Tests the custom formula and classification calculations on a bench plate of seven wells: S1 and
 * S2 in the bench's default group and S3 in G2. Reads builds raw measurements whose per-well
 * values come from a lambda of the well and its wavelength or iteration. Each test feeds those
 * measurements into a CustomFormulaStep or ClassificationStep through the Formula or Classify
 * helper. Expected numbers are traced from the lambdas, with WellLocationX as the well position 0
 * to 6. xUnit builds a new FormulaTests instance for each test, so every test starts from a fresh
 * bench.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.General;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Xunit;
using Res = Brimerel.MIP.Reader.Calculations.Resources.Calculations;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    /// <summary>
    /// Measurements of the bench's plate: value(well, wavelength or iteration)
    /// </summary>
    internal static class Reads
    {
        /// <summary>
        /// Concatenates b.Results for each listed wavelength, so a two-wavelength read carries both
        /// sets of rows under one filter step.
        /// </summary>
        public static RawMeasurement Filter(Bench b, string name, Func<Well, int, double> value, params int[] wavelengths)
        {
            var step = new PhotometricFilterMeasurementStep { Name = name, Filters = wavelengths.Select(w => new Filter { Wavelength = w }).ToList() };
            return b.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = wavelengths.SelectMany(w => b.Results(x => value(x, w), w)).ToList() }, step);
        }

        /// <summary>
        /// Gives the step a KineticLoopStep parent and repeats the 450 nm rows for iterations 0 to
        /// iterations-1, each filled with value(well, iteration).
        /// </summary>
        public static RawMeasurement Kinetic(Bench b, string name, Func<Well, int, double> value, int iterations)
        {
            var step = new PhotometricFilterMeasurementStep { Name = name, Parent = new KineticLoopStep(), Filters = { new Filter { Wavelength = 450 } } };
            return b.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = Enumerable.Range(0, iterations).SelectMany(i => b.Results(x => value(x, i), 450, 0, i)).ToList() }, step);
        }

        public static RawMeasurement Spectrum(Bench b, string name, Func<Well, int, double> value, params int[] wavelengths)
        {
            // Start, end and step size come from the first, last and first two wavelengths, so the
            // list needs at least two evenly spaced entries; 400, 410, 420 gives 400 to 420 in
            // steps of 10.
            var step = new PhotometricSpectrumMeasurementStep { Name = name, StartWavelength = wavelengths.First(), EndWavelength = wavelengths.Last(), StepSize = wavelengths[1] - wavelengths[0] };
            return b.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = wavelengths.SelectMany(w => b.Results(x => value(x, w), w)).ToList() }, step);
        }
    }

    public class FormulaTests
    {
        private readonly Bench _b = new Bench();
        private readonly SampleGroup _g2;
        private readonly Sample _s1;
        private readonly Sample _s2;
        private readonly Sample _s3;

        /// <summary>
        /// Group 1: S1 (2 replicates, dilution 2) and S2 (2, dilution 4) in wells 0-3; G2: S3 (3, dilution 1) in wells 4-6
        /// </summary>
        public FormulaTests()
        {
            _g2 = _b.AddGroup("G2");
            _s1 = _b.AddSample("S1", SampleType.Unknown, 2, dilution: 2);
            _s2 = _b.AddSample("S2", SampleType.Unknown, 2, dilution: 4);
            _s3 = _b.AddSample("S3", SampleType.Unknown, 3, dilution: 1, groups: _g2);
        }

        /// <summary>
        /// Well position 0 to 6, used to compute each row's expected value.
        /// </summary>
        private static int X(ResultRow row) => row.Well.WellLocationX;

        /// <summary>
        /// Runs one CustomFormulaStep named CF over the given groups; tests check the returned
        /// Errors and Item.ResultData.
        /// </summary>
        private CustomFormula Formula(string formula, IEnumerable<SampleGroup> groups, params FormulaVariable[] variables)
        {
            return _b.Run(new CustomFormula(), new CustomFormulaStep { Name = "CF", Formula = formula, SampleGroups = groups.ToList(), Variables = variables.ToList() });
        }

        /// <summary>
        /// A null source leaves DataSourceStep null, which the validator reports as a missing
        /// source step; ex chooses the wavelength to read from a multi-wavelength source.
        /// </summary>
        private static FormulaVariable Var(string name, CalculationBase source, Sample sample = null, Replicate replicate = null, int? ex = null, ResultField field = ResultField.Value)
        {
            return new FormulaVariable { Name = name, DataSourceStep = source?.Step, Sample = sample, Replicate = replicate, ExcitationWavelength = ex, Field = field };
        }

        [Fact]
        public void CustomFormulaCombinesTheResultsOfTwoStepsPerSampleGroup()
        {
            var a = Reads.Filter(_b, "A", (w, l) => 10 + w.WellLocationX, 450);
            var b = Reads.Filter(_b, "B", (w, l) => 1 + w.WellLocationX, 450);
            var formulas = new Dictionary<string, Func<double, double, double>>
            {
                { "A/B", (x, y) => x / y }, { "A-B", (x, y) => x - y }, { "-A*2", (x, y) => -x * 2 }, { "(A+B)/2", (x, y) => (x + y) / 2 }
            };
            // Each well gets A = 10 + x and B = 1 + x, so for A/B well 2 gives 12 / 3 = 4; all
            // seven wells get a row, in the group their sample belongs to.
            foreach (var formula in formulas)
            {
                var cf = Formula(formula.Key, new[] { _b.Group, _g2 }, Var("A", a), Var("B", b));

                Assert.Empty(cf.Errors);
                Assert.Equal(7, cf.Item.ResultData.Count);
                Assert.All(cf.Item.ResultData, r => Assert.Equal(formula.Value(10 + X(r), 1 + X(r)), r.Value.Value, 12));
                Assert.All(cf.Item.ResultData, r => Assert.Same(X(r) < 4 ? _b.Group : _g2, r.SampleGroups.Single()));
            }
        }

        [Fact]
        public void CustomFormulaFunctionsGiveOneRowPerGroupAndMeanTakesOneArgument()
        {
            var a = Reads.Filter(_b, "A", (w, l) => 10 + w.WellLocationX, 450);
            var b = Reads.Filter(_b, "B", (w, l) => 1, 450);
            var groups = new[] { _b.Group, _g2 };

            // Aggregates collapse each group to one row, taken from the well that holds the
            // result. A runs 10 to 13 in the default group and 14 to 16 in G2, so MAX picks S2's
            // second replicate (13) and S3's third (16), and MIN, written in lowercase, still
            // picks the first replicate of S1 and S3.
            var max = Formula("MAX(A)", groups, Var("A", a)).Item.ResultData;
            var min = Formula("min(A)", groups, Var("A", a)).Item.ResultData;
            var mean = Formula("MEAN(A)", groups, Var("A", a)).Item.ResultData;
            var two = Formula("MEAN(A,B)", groups, Var("A", a), Var("B", b));

            Assert.Equal(new[] { "S2 2 13", "S3 3 16" }, max.Select(r => $"{r.Sample.Name} {r.ReplicateString} {r.Value.Value}"));
            Assert.Equal(new[] { "S1 1 10", "S3 1 14" }, min.Select(r => $"{r.Sample.Name} {r.ReplicateString} {r.Value.Value}"));
            // (10 + 11 + 12 + 13) / 4 = 11.5 and (14 + 15 + 16) / 3 = 15.
            Assert.Equal(new[] { 11.5, 15 }, mean.Select(r => r.Value.Value));
            // MEAN accepts one argument, so passing two gives a single error and no rows.
            Assert.Equal("Too many arguments for 'MEAN'", two.Errors.Single().Message);
            Assert.Empty(two.Item.ResultData);
        }

        [Fact]
        public void CustomFormulaMergesKineticAndSpectralDataWithASampleOrReplicateVariable()
        {
            // K holds x + 10i over three iterations. S, limited to S1, averages wells 0 and 1 per
            // iteration to 0.5 + 10i, so A-S is x - 0.5 in every iteration, over 4 wells × 3
            // iterations = 12 rows.
            var kinetic = Reads.Kinetic(_b, "K", (w, i) => w.WellLocationX + 10 * i, 3);
            var spectrum = Reads.Spectrum(_b, "Sp", (w, l) => w.WellLocationX + l, 400, 410, 420);
            var replicate = _b.WellsOf(_s1).First().Replicate;

            var perIteration = Formula("A-S", new[] { _b.Group }, Var("A", kinetic), Var("S", kinetic, _s1));
            // R follows each wavelength for one replicate of S1; with Sp = x + l, A-R equals x
            // only if R reads well 0's value, 0 + l = l.
            var perWavelength = Formula("A-R", new[] { _b.Group }, Var("A", spectrum), Var("R", spectrum, _s1, replicate));

            Assert.Empty(perIteration.Errors);
            Assert.True(perIteration.Item.IsKinetic);
            Assert.Equal(12, perIteration.Item.ResultData.Count);
            Assert.Equal(new[] { 0, 1, 2 }, perIteration.Item.ResultData.Where(r => X(r) == 3).Select(r => r.Iteration));
            Assert.All(perIteration.Item.ResultData, r => Assert.Equal(X(r) - 0.5, r.Value.Value, 12));
            Assert.Empty(perWavelength.Errors);
            Assert.True(perWavelength.Item.IsSpectral);
            Assert.Equal(new[] { 400, 410, 420 }, perWavelength.Item.ResultData.Where(r => X(r) == 2).Select(r => r.ExcitationWavelength));
            Assert.All(perWavelength.Item.ResultData, r => Assert.Equal(X(r), r.Value.Value, 12));
        }

        [Fact]
        public void CustomFormulaReadsAChosenWavelengthAndAFieldOtherThanTheValue()
        {
            // Multi reads 100 + x at 620 nm and 1 at 450 nm; adding DilutionFactor to the step's
            // result fields makes that field readable by D.
            var multi = Reads.Filter(_b, "Multi", (w, l) => l == 620 ? 100 + w.WellLocationX : 1, 450, 620);
            multi.Step.ResultFields.Add(ResultField.DilutionFactor);

            var cf = Formula("A*D", new[] { _b.Group, _g2 }, Var("A", multi, ex: 620), Var("D", multi, ex: 450, field: ResultField.DilutionFactor));

            Assert.Empty(cf.Errors);
            // A*D gives 100 × 2 and 101 × 2 for S1, 102 × 4 and 103 × 4 for S2, and 104 to 106 × 1
            // for S3.
            Assert.Equal(new[] { 200.0, 202, 408, 412, 104, 105, 106 }, cf.Item.ResultData.Select(r => r.Value.Value));
        }

        [Fact]
        public void FormulaVariableValidatorReportsEachVariableMistake()
        {
            var m = Reads.Filter(_b, "M", (w, l) => 1, 450);
            var multi = Reads.Filter(_b, "Multi", (w, l) => 1, 450, 620);
            // Pending is placed in the tree but never run, so a variable on it is not ready.
            var pending = new Step { Name = "Pending" };
            _b.Tree.Root.Add(pending, new BlankSubtraction());
            // Each case holds one mistake and must yield exactly its message on the Variables
            // property, with no rows. Only letters and digits pass as names, Ghost is never added
            // to the tree, M lacks DilutionFactor in its fields, and the two-wavelength Multi
            // needs ex.
            var cases = new (FormulaVariable[] Variables, string Message)[]
            {
                (new[] { Var("A", m), Var("A", multi, ex: 450) }, "The variable 'A' is already defined in this step. Please enter a unique name."),
                (new[] { Var("", m) }, Res.CustomFormulaEmptyVariable),
                (new[] { Var("A_1", m) }, "Invalid variable name 'A_1' on a Custom formula step. Only roman letters and digits are allowed. Please choose another name."),
                (new[] { Var("A", null) }, Res.CustomFormulaNoSourceStep),
                (new[] { new FormulaVariable { Name = "A", DataSourceStep = new Step { Name = "Ghost" }, Field = ResultField.Value } }, "Source step Ghost not found. Please check input variables."),
                (new[] { new FormulaVariable { Name = "A", DataSourceStep = pending, Field = ResultField.Value } }, "The 'A' is not ready as the step 'Pending' has not been completed."),
                (new[] { Var("A", m, field: ResultField.DilutionFactor) }, "The field 'DilutionFactor'is not found in 'M'."),
                (new[] { Var("A", multi, ex: 500) }, "Invalid excitation wavelength in 'Multi'."),
                (new[] { new FormulaVariable { Name = "A", DataSourceStep = multi.Step, Field = ResultField.Value, EmissionWavelength = 500 } }, "Invalid emission wavelength in 'Multi'."),
                (new[] { Var("A", multi) }, Res.CustomFormulaWavelengthNotSelected)
            };
            foreach (var c in cases)
            {
                var cf = Formula("A", new[] { _b.Group }, c.Variables);

                Assert.Equal(c.Message, cf.Errors.Single().Message);
                Assert.Equal("Variables", cf.Errors.Single().Property);
                Assert.Empty(cf.Item.ResultData);
            }

            var formula = Formula("A", new[] { _b.Group }, Var("A", m));
            // A validator limited to Wavelengths accepts a valid 450 nm variable on Multi.
            Assert.True(new FormulaVariableValidator(FormulaValidationFlags.Wavelengths).Validate(formula, new[] { Var("A", multi, ex: 450) }, _b.Tree, new List<SampleGroup> { _b.Group }, _b.Layout, out _));
            // Even with only the Field flag, a variable with no source step is still reported.
            Assert.False(new FormulaVariableValidator(FormulaValidationFlags.Field).Validate(formula, new[] { Var("A", null) }, _b.Tree, new List<SampleGroup> { _b.Group }, _b.Layout, out var errors));
            Assert.Equal(Res.CustomFormulaNoSourceStep, errors.Single().Message);
        }

        [Fact]
        public void CustomFormulaReportsAFormulaOrVariableThatCannotBeCalculated()
        {
            var kinetic = Reads.Kinetic(_b, "K", (w, i) => i, 3);
            // Disabling one of S1's rows at iteration 1 makes averaging S fail, with a message
            // that begins with the source step and variable.
            kinetic.Item.ResultData.First(r => r.Sample == _s1 && r.Iteration == 1).Disabled = true;

            var unbalanced = Formula("(A+A", new[] { _b.Group }, Var("A", kinetic));
            var average = Formula("S", new[] { _b.Group }, Var("S", kinetic, _s1));

            // The reported position counts from 1: the '(' is the first character of the formula.
            Assert.Equal("Unbalanced parentheses: '(' at position 1 is not closed", unbalanced.Errors.Single().Message);
            Assert.Equal("Formula", unbalanced.Errors.Single().Property);
            Assert.StartsWith("Error calculating stepK : Variable S. Wells in a collection", average.Errors.Single().Message);
            Assert.Empty(average.Item.ResultData);
        }

        [Fact]
        public void CalculationValidationHelperRejectsGroupsSamplesAndReplicatesOutsideTheStepOrLayout()
        {
            var m = Reads.Filter(_b, "M", (w, l) => 1, 450);
            var s1Replicate = _b.WellsOf(_s1).First().Replicate;
            var foreign = new SampleGroup { Name = "Elsewhere" };
            // Each case breaks one rule against the chosen group or the layout: S3 belongs to G2,
            // Ghost is not on the plate, s1Replicate belongs to S1 rather than S2 and cannot stand
            // without a sample, and Elsewhere is not among the bench's groups. Only the first
            // error is compared.
            var cases = new (FormulaVariable Variable, SampleGroup Group, string Message)[]
            {
                (Var("A", m, _s3), _b.Group, Res.CalculationErrorInvalidSampleInGroups),
                (Var("A", m, new Sample { Name = "Ghost", Groups = { _b.Group } }), _b.Group, Res.CalculationErrorInvalidSample),
                (Var("A", m, _s2, s1Replicate), _b.Group, Res.CalculationErrorInvalidReplicate),
                (Var("A", m, null, s1Replicate), _b.Group, Res.CalculationErrorInvalidReplicate),
                (Var("A", m), foreign, Res.CalculationErrorSampleGroupDoesNotExist)
            };
            foreach (var c in cases)
            {
                Assert.Equal(c.Message, Formula("A", new[] { c.Group }, c.Variable).Errors.First().Message);
            }

            // Classification runs the same group check and reports the unknown group as its single
            // error.
            var classification = _b.Run(new Classification(), new ClassificationStep { SampleGroups = { foreign }, CutOffLimits = { new CutoffLimit { OrderNum = 0 } } }, m);
            Assert.Equal(Res.CalculationErrorSampleGroupDoesNotExist, classification.Errors.Single().Message);
        }

        /// <summary>
        /// Limit i gets OrderNum i and category name Ci, so the first limit sets the lowest band.
        /// </summary>
        private Classification Classify(CalculationBase source, int? ex, params string[] limits)
        {
            var step = new ClassificationStep
            {
                SampleGroups = { _b.Group, _g2 },
                ExcitationWavelength = ex,
                CutOffLimits = limits.Select((f, i) => new CutoffLimit { OrderNum = i, Formula = f, CategoryName = "C" + i }).ToList()
            };
            return _b.Run(new Classification(), step, source);
        }

        /// <summary>
        /// Signals are indexed by x: wells 0-1 hold S1, 2-3 hold S2 and 4-6 hold S3.
        /// </summary>
        private static readonly double[] Signals = { 1.0, 1.2, 2.1, 3.0, 2.5, 0.5, 0.7 };

        [Fact]
        public void ClassificationGivesEachRowTheCategoryOfItsLimit()
        {
            var m = Reads.Filter(_b, "M", (w, l) => Signals[w.WellLocationX], 450);

            // A blank first limit becomes negative infinity, 2 stays 2, and [S1]*2 doubles the S1
            // mean (1.0 + 1.2) / 2 = 1.1 to 2.2. So 2.1 falls in C1, 3.0 and 2.5 fall in C2, and
            // the rest fall in C0.
            var c = Classify(m, null, "", "2", "[S1]*2");

            Assert.Empty(c.Errors);
            Assert.Equal(new[] { double.NegativeInfinity, 2, 2.2 }, c.CutoffLimitValues.Values.Select(v => Math.Round(v, 9)));
            var rows = c.Item.ResultData.Cast<ClassificationResultRow>().ToList();
            Assert.Equal(new[] { "C0", "C0", "C1", "C2", "C2", "C0", "C0" }, rows.Select(r => r.Category));
            // Value holds the category index, and each row keeps its sample's group.
            Assert.Equal(new[] { 0.0, 0, 1, 2, 2, 0, 0 }, rows.Select(r => r.Value.Value));
            Assert.Equal(new[] { _b.Group, _b.Group, _b.Group, _b.Group, _g2, _g2, _g2 }, rows.Select(r => r.SampleGroups.Single()));
        }

        [Fact]
        public void ClassificationLimitsReadReplicatesAndReportTheirMistakes()
        {
            var m = Reads.Filter(_b, "M", (w, l) => Signals[w.WellLocationX], 450);
            var multi = Reads.Filter(_b, "Multi", (w, l) => l == 620 ? Signals[w.WellLocationX] : 0, 450, 620);

            // [S1:A2] reads 1.2, the Signals[1] replicate of S1, so the limits are negative
            // infinity, 2.2 and 2.6, and only 2.5 (C1) and 3.0 (C2) leave C0.
            var replicate = Classify(m, null, "", "[S1:A2]+1", "2.6");
            // At 620 nm Multi repeats Signals, so 2.1, 3.0 and 2.5 reach C1 with limit 2.
            var chosen = Classify(multi, 620, "", "2");

            Assert.Equal(new[] { "C0", "C0", "C0", "C2", "C1", "C0", "C0" }, replicate.Item.ResultData.Cast<ClassificationResultRow>().Select(r => r.Category));
            Assert.Equal(2.2, replicate.CutoffLimitValues.Values.ElementAt(1), 12);
            Assert.Equal(new[] { "C0", "C0", "C1", "C1", "C1", "C0", "C0" }, chosen.Item.ResultData.Cast<ClassificationResultRow>().Select(r => r.Category));
            // A blank first limit is accepted, but a blank second limit is reported at
            // CollectionIndex 1.
            var empty = Classify(m, null, "", "", "3").Errors.Single();
            Assert.Equal(Res.ClassificationEmptyLimit, empty.Message);
            Assert.Equal(1, empty.CollectionIndex);
            // A name in brackets that matches no sample is reported as an unused variable.
            Assert.Equal("variable '[Nope]' was not used in the result formula.", Classify(m, null, "", "[Nope]").Errors.Single().Message);
            // Limits must rise in order, so 3 followed by 2 conflicts.
            Assert.Equal(Res.ClassificationConflictingLimits, Classify(m, null, "", "3", "2").Errors.Single().Message);
            // Without a chosen wavelength, the two-wavelength Multi yields the wavelength error
            // twice and no rows.
            var notChosen = Classify(multi, null, "", "2");
            Assert.Equal(new[] { Res.ClassificationWavelengthNotSelected, Res.ClassificationWavelengthNotSelected }, notChosen.Errors.Select(e => e.Message));
            Assert.Empty(notChosen.Item.ResultData);
        }
    }
}
