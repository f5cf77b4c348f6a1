/*
 * Checks the calculation steps that turn reader results into result rows: the raw measurement,
 * blank subtraction, dilution correction, replicate averages with SD and CV, and the debug table.
 * Each test places samples on a Bench and builds one Result per well with the helpers. It runs a
 * RawMeasurement against a measurement step, then passes that raw item as input to the next
 * calculation. Expected values are mostly compared as one space-separated string of rounded values
 * in well order, so a test's value list and its expected string line up well by well.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Xunit;
using Res = Brimerel.MIP.Reader.Calculations.Resources.Calculations;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// One result per well with the values in the order the wells were placed
        /// </summary>
        internal static List<Result> Results(Bench bench, int ex, int em, int iteration, params double[] values)
        {
            // values is indexed by each well's position on the plate, so it needs one entry per
            // placed well, empty wells included; e.g. after a two-replicate blank and a
            // two-replicate standard, values[2] goes to the first standard well.
            return bench.Results(w => values[bench.Plate.Wells.IndexOf(w)], ex, em, iteration);
        }

        internal static PhotometricFilterMeasurementStep Filters(params int[] wavelengths)
        {
            // Filters keep the given order, and that order sets the order of the wavelength pairs
            // the raw item reports (450 before 620 in the tests below).
            return new PhotometricFilterMeasurementStep { Filters = wavelengths.Select(w => new Filter { Wavelength = w }).ToList() };
        }

        internal static T Kinetic<T>(T step) where T : Step
        {
            // A KineticLoopStep parent is what makes a measurement kinetic in these tests; the
            // loop is a fresh one and is not added to the protocol.
            step.Parent = new KineticLoopStep();
            return step;
        }

        internal static RawMeasurement Raw(Bench bench, Step step, List<Result> results)
        {
            // Raw passes a zero tuple; the first test shows how a non-zero first item shifts
            // measurement times.
            return bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = results }, step);
        }

        internal static ResultRow Row(CalculationBase calculation, Sample sample, string replicate = "1", int iteration = 0, int ex = 450)
        {
            // Single throws unless exactly one row matches, so with several wavelengths or
            // iterations the caller must name ex or iteration; the defaults pick replicate "1",
            // iteration 0 at 450 nm.
            return calculation.Item.ResultData.Single(r => r.Sample == sample && r.ReplicateString == replicate && r.Iteration == iteration && r.ExcitationWavelength == ex);
        }

        /// <summary>
        /// The values rounded, ordered by well, iteration and wavelength, each after its key if one is given
        /// </summary>
        internal static string Values(Bench bench, CalculationBase calculation, Func<ResultRow, int> key = null)
        {
            // Rows sort by their well's position, then iteration, then excitation wavelength.
            // Rounding to 4 places and the invariant culture make 0.1 print as "0.1" on any
            // machine, and NaN prints as "NaN". With a key, each value reads like "1:2".
            return string.Join(" ", calculation.Item.ResultData.OrderBy(r => bench.Plate.Wells.IndexOf(r.Well)).ThenBy(r => r.Iteration).ThenBy(r => r.ExcitationWavelength)
                .Select(r => (key == null ? string.Empty : key(r) + ":") + Math.Round(r.Value.Value, 4).ToString(CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void RawMeasurementMakesOneRowPerWellWithItsSampleAndMeasurement()
        {
            // Wells in placement order: blank 0–1, standard 2–3, unknown 4–5, control 6 and the
            // empty well 7 added by NextWell, which matches the eight values.
            var bench = new Bench();
            var blank = bench.AddSample("B", SampleType.Blank);
            // The last argument shows up as the standard's concentration, 5, in the row asserted
            // below.
            var standard = bench.AddSample("S", SampleType.Standard, 2, 5);
            var unknown = bench.AddSample("U", SampleType.Unknown, 2, dilution: 2);
            var control = bench.AddSample("C", SampleType.Control, 1, dilution: 3);
            bench.NextWell();
            var results = Results(bench, 450, 0, 0, 0.1, 0.3, 1.0, 1.2, 2.0, 2.2, 0.5, 0.05);
            results.ForEach(r => r.RelativeMeasurementTime = 500);
            // Index 5 is the unknown's second replicate; its saturation must leave that row's
            // concentration NaN.
            results[5].Saturation = true;
            var step = Filters(450);
            step.UseTransmittance = true;

            // A relative time of 500 minus the 200 in the tuple gives the 300 expected as the
            // row's measurement time.
            var raw = bench.Run(new RawMeasurement(Tuple.Create(200, 0)) { Results = results }, step);

            Assert.Empty(raw.Errors);
            Assert.Equal("0.1 0.3 1 1.2 2 2.2 0.5 0.05", Values(bench, raw));
            var u2 = Assert.IsType<PhotometricResultRow>(Row(raw, unknown, "2"));
            // Absorbance and ParentValue both equal the raw 2.2, and the dilution factor 2 comes
            // from the sample.
            Assert.Equal(new[] { 2.2, 2.2, 2, 300, 450, 0, 0 }, new[] { u2.Absorbance, u2.ParentValue, u2.DilutionFactor, u2.MeasurementTime, u2.ExcitationWavelength, u2.EmissionWavelength, u2.Iteration });
            // 10^-0.2 is the same number as 100 · 10^-2.2, the transmittance of absorbance 2.2 as
            // a percentage; it is only filled because UseTransmittance is on.
            Assert.Equal(Math.Pow(10, -0.2), u2.Transmittance.Value, 12);
            Assert.True(u2.Saturated && double.IsNaN(u2.Concentration));
            Assert.Equal((results[5].Id, bench.Plate, bench.Group), (u2.ResultId.Value, u2.Plate, u2.SampleGroups.Single()));
            // Only unknowns and controls carry a dilution factor; the standard and the blank get
            // NaN, and the standard carries its concentration instead.
            Assert.Equal(new[] { 5, double.NaN, 3, double.NaN }, new[] { Row(raw, standard).Concentration, Row(raw, standard).DilutionFactor, Row(raw, control).DilutionFactor, Row(raw, blank).DilutionFactor });
            var empty = raw.Item.ResultData.Single(r => r.Well == bench.Plate.Wells[7]);
            // The empty well still gets a row, but it has no sample, no replicate and no group.
            Assert.True(empty.Sample == null && empty.Replicate == null && empty.SampleGroups.Count == 0);
            var pair = raw.Item.WavelengthInfo.GetDefaultSingleWavelengthPair();
            Assert.Equal((450, 0), (pair.Ex, pair.Em));
            // One filter with no loop parent and no multipoint flag gives a plain endpoint item.
            Assert.False(raw.Item.IsMultiWavelength || raw.Item.IsSpectral || raw.Item.IsKinetic || raw.Item.IsMultipoint);
            Assert.Equal((MeasurementSuperTechnologyType.Photometric, ResultDataType.Absorbance), (raw.Item.TechnologyType, raw.Item.ResultDataType));
        }

        [Fact]
        public void RawMeasurementTakesWavelengthsAndFlagsFromTheMeasurementStep()
        {
            var bench = new Bench();
            var unknown = bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            Func<Step, List<Result>, RawMeasurement> run = (step, results) => Raw(bench, step, results);
            Func<RawMeasurement, (int, int)[]> pairs = raw => raw.Item.WavelengthInfo.ToWavelengthPairList().Select(p => (p.Ex, p.Em)).ToArray();
            // The unknown has two wells: the first reads 1 + iteration and the second reads 2 +
            // ex, so each value shows which wavelength and iteration it came from, e.g. 622 at 620
            // nm.
            Func<int, int, int, List<Result>> results2 = (ex, em, iteration) => Results(bench, ex, em, iteration, 1 + iteration, 2 + ex);

            var twoFilters = run(Filters(450, 620), results2(450, 0, 0).Concat(results2(620, 0, 0)).ToList());
            Assert.True(twoFilters.Item.IsMultiWavelength);
            Assert.Equal(new[] { (450, 0), (620, 0) }, pairs(twoFilters));
            var at620 = (PhotometricResultRow)Row(twoFilters, unknown, "2", ex: 620);
            // Transmittance stays null because UseTransmittance is not set on this step.
            Assert.True(at620.Absorbance == 622 && at620.Transmittance == null);

            // Only 400 nm results are supplied; the spectrum's start and end come from the step,
            // not from the results.
            var spectrum = run(new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 50 }, results2(400, 0, 0));
            Assert.True(spectrum.Item.IsSpectral && spectrum.Item.WavelengthInfo.IsExcitationSpectrum);
            Assert.Equal((400, 500, WavelengthFormat.Absorption), (spectrum.Item.WavelengthInfo.ExcitationSpectrum.Start, spectrum.Item.WavelengthInfo.ExcitationSpectrum.End, spectrum.Item.WavelengthInfo.WavelengthFormat));

            var fluo = run(new FluorometricFilterMeasurementStep { Filters = { new FilterPair { ExcitationWavelength = 485, EmissionWavelength = 535 } } }, results2(485, 535, 0));
            Assert.Equal(new[] { (485, 535) }, pairs(fluo));
            Assert.Equal(MeasurementSuperTechnologyType.Fluorometric, fluo.Item.TechnologyType);
            Assert.Equal(535, Assert.IsType<ResultRow>(Row(fluo, unknown, ex: 485)).EmissionWavelength);
            var fluoMulti = run(new FluorometricMultiWLMeasurementStep { Wavelengths = { new FilterPair { ExcitationWavelength = 485, EmissionWavelength = 535 }, new FilterPair { ExcitationWavelength = 530, EmissionWavelength = 590 } } },
                results2(485, 535, 0).Concat(results2(530, 590, 0)).ToList());
            Assert.True(fluoMulti.Item.IsMultiWavelength);
            Assert.Equal(new[] { (485, 535), (530, 590) }, pairs(fluoMulti));

            // A normal luminometric reading has no wavelength pair; luminometric filters add pairs
            // with excitation 0 and the filter as emission.
            var lumi = run(new LuminometricMeasurementStep { Normal = true }, results2(0, 0, 0));
            Assert.Empty(pairs(lumi));
            Assert.Equal(MeasurementSuperTechnologyType.Luminometric, lumi.Item.TechnologyType);
            Assert.Equal(new[] { (0, 560) }, pairs(run(new LuminometricMeasurementStep { Filters = { new Filter { Wavelength = 560 } } }, results2(0, 560, 0))));
            // Both wavelengths are listed although results exist only at 560, so the pairs follow
            // the step's settings.
            Assert.Equal(new[] { (0, 560), (0, 620) }, pairs(run(new LuminometricMeasurementStep { Wavelengths = { new Filter { Wavelength = 560 }, new Filter { Wavelength = 620 } } }, results2(0, 560, 0))));

            var kinetic = run(Kinetic(Filters(450)), results2(450, 0, 0).Concat(results2(450, 0, 1)).ToList());
            Assert.True(kinetic.Item.IsKinetic && !kinetic.Item.IsMultipoint);
            // Sorted by well, then iteration: the first well gives 1 and 2 (1 + iteration), and
            // the second well gives 452 twice.
            Assert.Equal("0:1 1:2 0:452 1:452", Values(bench, kinetic, r => r.Iteration));
            Assert.Equal(100, Row(kinetic, unknown, "2", 1).MeasurementTime);

            var pointResults = results2(450, 0, 0);
            // Only the second well gets a point position, and its row copies it.
            pointResults[1].WellPointX = 3;
            pointResults[1].WellPointY = 2;
            var multipointStep = Filters(450);
            multipointStep.IsMultipoint = true;
            var multipoint = run(multipointStep, pointResults);
            Assert.True(multipoint.Item.IsMultipoint && !multipoint.Item.IsKinetic);
            Assert.Equal((3, 2), (Row(multipoint, unknown, "2").WellPointX, Row(multipoint, unknown, "2").WellPointY));
        }

        [Fact]
        public void BlankSubtractionSubtractsTheMeanOfTheValidBlanksOfTheSampleGroupAndSpecificBlanks()
        {
            // Wells: B1 0–1, B2 2–5 in Group 2, U1 6–7, U2 8–9 in Group 2, SB 10–11, U3 12, and an
            // empty well 13; the 14 values follow this order.
            var bench = new Bench();
            var g2 = bench.AddGroup("Group 2");
            bench.AddSample("B1", SampleType.Blank, 2);
            bench.AddSample("B2", SampleType.Blank, 4, groups: g2);
            var u1 = bench.AddSample("U1", SampleType.Unknown, 2, dilution: 1);
            bench.AddSample("U2", SampleType.Unknown, 2, dilution: 1, groups: g2);
            var specificBlank = bench.AddSample("SB", SampleType.Blank, 2);
            specificBlank.IsSpecificBlank = true;
            var u3 = bench.AddSample("U3", SampleType.Unknown, 1, dilution: 1);
            u3.SpecificBlank = specificBlank;
            bench.NextWell();
            var results = Results(bench, 450, 0, 0, 0.1, 0.3, 0.5, 0.5, 9, 9, 1.2, 1.5, 2.5, 3.0, 0.4, 0.6, 2.5, 7);
            // Well 4 (B2) is disabled, well 5 (B2) is saturated and well 7 (U1) is disabled, so
            // these drop out of the blank means and give NaN.
            results[4].Disabled = results[5].Saturation = results[7].Disabled = true;
            var raw = Raw(bench, Filters(450), results);

            var blanked = bench.Run(new BlankSubtraction(), new Step(), raw);

            Assert.Empty(blanked.Errors);
            // The default group's blank mean is (0.1 + 0.3) / 2 = 0.2, so U1's 1.2 becomes 1.
            // Group 2's valid blanks average 0.5, so U2 gives 2 and 2.5. Each SB well subtracts
            // its own reading and gives 0, and U3 gives 2.5 − 0.5. Thirteen values mean the empty
            // well gets no row.
            Assert.Equal("-0.1 0.1 0 0 NaN NaN 1 NaN 2 2.5 0 0 2", Values(bench, blanked));
            // A specific-blank well's blank value is its own reading, here 0.6 for replicate 2.
            Assert.Equal(new[] { 0.2, 0.5, 0.6 }, new[] { Row(blanked, u1), Row(blanked, u3), Row(blanked, specificBlank, "2") }.Select(r => ((BlankSubtractionResultRow)r).BlankValue));
            // ParentValue keeps the value from before the subtraction.
            Assert.Equal(1.2, Row(blanked, u1).ParentValue);
            Assert.Equal(ResultDataType.Absorbance | ResultDataType.BlankSubtraction, blanked.Item.ResultDataType);
        }

        [Fact]
        public void BlankSubtractionKeepsIterationsWavelengthsGroupsAndSpecificBlanksApart()
        {
            var bench = new Bench();
            bench.AddSample("B", SampleType.Blank, 2);
            bench.AddSample("U", SampleType.Unknown, 1, dilution: 1);
            // Blank means are taken per iteration: 0.2 for iteration 0 and 0.6 for iteration 1, so
            // U gives 1 − 0.2 = 0.8 and 2 − 0.6 = 1.4.
            var kinetic = Raw(bench, Kinetic(Filters(450)), Results(bench, 450, 0, 0, 0.1, 0.3, 1).Concat(Results(bench, 450, 0, 1, 0.5, 0.7, 2)).ToList());
            Assert.Equal("-0.1 -0.1 0.1 0.1 0.8 1.4", Values(bench, bench.Run(new BlankSubtraction(), new Step(), kinetic)));
            // The same holds per wavelength: the blank mean is 0.2 at 450 and 1 at 620, so U gives
            // 0.8 and 2, and both blanks give 0 at 620.
            var twoFilters = Raw(bench, Filters(450, 620), Results(bench, 450, 0, 0, 0.1, 0.3, 1).Concat(Results(bench, 620, 0, 0, 1, 1, 3)).ToList());
            Assert.Equal("-0.1 0 0.1 0 0.8 2", Values(bench, bench.Run(new BlankSubtraction(), new Step(), twoFilters)));
            // A spectrum under a kinetic loop is refused with a single error.
            var spectral = Raw(bench, Kinetic(new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 100 }), Results(bench, 400, 0, 0, 0.1, 0.3, 1));
            Assert.Equal(Res.KineticSpectralDataNotSupported, Assert.Single(bench.Run(new BlankSubtraction(), new Step(), spectral).Errors).Message);

            bench = new Bench();
            var g2 = bench.AddGroup("Group 2");
            bench.AddSample("B1", SampleType.Blank, 1);
            bench.AddSample("B2", SampleType.Blank, 1, groups: g2);
            // U belongs to both groups, and its 1.0 − 0.3 = 0.7 uses both B1 (0.2) and B2 (0.4).
            bench.AddSample("U", SampleType.Unknown, 1, dilution: 1, groups: new[] { bench.Group, g2 });
            var partly = bench.AddSample("SB1", SampleType.Blank, 2);
            var none = bench.AddSample("SB2", SampleType.Blank, 2);
            partly.IsSpecificBlank = none.IsSpecificBlank = true;
            bench.AddSample("U3", SampleType.Unknown, 1, dilution: 1).SpecificBlank = partly;
            var u4 = bench.AddSample("U4", SampleType.Unknown, 1, dilution: 1);
            u4.SpecificBlank = none;
            var results = Results(bench, 450, 0, 0, 0.2, 0.4, 1.0, 0.4, 0.6, 5, 5, 2.5, 2.5);
            // With SB1's first replicate disabled, SB1's blank is its other reading, 0.6, so U3
            // gives 2.5 − 0.6 = 1.9. Both SB2 wells are saturated, so U4 keeps 2.5 with a blank
            // value of 0.
            results[3].Disabled = results[5].Saturation = results[6].Saturation = true;
            var blanked = bench.Run(new BlankSubtraction(), new Step(), Raw(bench, Filters(450), results));
            Assert.Equal("0 0 0.7 NaN 0 NaN NaN 1.9 2.5", Values(bench, blanked));
            Assert.Equal(0.0, ((BlankSubtractionResultRow)Row(blanked, u4)).BlankValue);
        }

        [Fact]
        public void DilutionCorrectionMultipliesUnknownsByTheirDilutionFactor()
        {
            var bench = new Bench();
            bench.AddSample("S", SampleType.Standard, 2, 4);
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 4);
            bench.AddSample("C", SampleType.Control, 1, dilution: 3);
            // The standard wells read 0.8 and 0.9, the unknown wells 0.5 and 0.25, and the control
            // well 0.6.
            var raw = Raw(bench, Filters(450), Results(bench, 450, 0, 0, 0.8, 0.9, 0.5, 0.25, 0.6));

            var corrected = bench.Run(new DilutionCorrection(), new Step(), raw);

            Assert.Empty(corrected.Errors);
            // Only the unknown is multiplied by its factor 4 (0.5 → 2, 0.25 → 1); the control
            // keeps 0.6 despite its factor 3.
            Assert.Equal("0.8 0.9 2 1 0.6", Values(bench, corrected));
            Assert.True(corrected.Item.ResultDataType.HasFlag(ResultDataType.DilutionCorrected));
        }

        [Theory]
        [InlineData(0.0)]
        [InlineData(-2.0)]
        [InlineData(null)]
        public void DilutionCorrectionRejectsAMissingZeroOrNegativeDilutionFactor(double? dilution)
        {
            var bench = new Bench();
            bench.AddSample("U1", SampleType.Unknown, 2, dilution: 2);
            // A bad factor on U2 alone is enough to fail the whole calculation.
            bench.AddSample("U2", SampleType.Unknown, 1, dilution: dilution);
            var raw = Raw(bench, Filters(450), Results(bench, 450, 0, 0, 1, 2, 3));

            var corrected = bench.Run(new DilutionCorrection(), new Step(), raw);

            Assert.False(corrected.Calculate());
            Assert.Equal(Res.DilutionCorrectionInvalidDilutionFactor, Assert.Single(corrected.Errors).Message);
            // No rows are produced at all, not even for U1, whose factor is valid.
            Assert.Empty(corrected.Item.ResultData);
        }

        [Fact]
        public void AverageSDCVGivesAverageSDAndCVOfTheValidReplicatesPerSample()
        {
            var bench = new Bench();
            bench.AddSample("S1", SampleType.Unknown, 3, dilution: 1);
            bench.AddSample("S2", SampleType.Unknown, 2, dilution: 1);
            bench.AddSample("S3", SampleType.Unknown, 3, dilution: 1);
            // S1 reads 1, 2, 3; S2 reads 4, 6; S3 reads 10, 20, 14, with 20 disabled.
            var results = Results(bench, 450, 0, 0, 1, 2, 3, 4, 6, 10, 20, 14);
            results[6].Disabled = true;

            var average = bench.Run(new AverageSDCV(), new AverageSDCVStep(), Raw(bench, Filters(450), results));

            Assert.Empty(average.Errors);
            // S1 gives mean 2, SD 1, CV 50 %. S2 gives mean 5, SD √2 ≈ 1.4142, CV 28.28. S3 over
            // 10 and 14 gives mean 12, SD 2.8284, CV 23.57. The SDs divide by n − 1.
            Assert.Equal("2 1 50 5 1.4142 28.2843 12 2.8284 23.5702", string.Join(" ", average.Item.ResultData.Cast<AverageRowSDCVResultRow>()
                .SelectMany(r => new[] { r.AVG, r.SD, r.CV }).Select(v => Math.Round(v, 4).ToString(CultureInfo.InvariantCulture))));
            // Each sample yields one row, and that row's value is the sample's mean.
            Assert.Equal("2 5 12", Values(bench, average));
            Assert.True(average.Item.ResultDataType.HasFlag(ResultDataType.XRepeat | ResultDataType.C));
        }

        [Fact]
        public void AverageSDCVAveragesPerIterationAndWavelengthAndRejectsKineticSpectralAndMultipointData()
        {
            var bench = new Bench();
            var disabled = bench.AddSample("D", SampleType.Unknown, 2, dilution: 1);
            bench.AddSample("S", SampleType.Unknown, 2, dilution: 1);
            var results = Results(bench, 450, 0, 0, 7, 7, 1, 3).Concat(Results(bench, 450, 0, 1, 7, 7, 5, 9)).Concat(Results(bench, 620, 0, 0, 7, 7, 2, 2)).ToList();
            // Every well of D is disabled, so each average of D is NaN, but its rows remain.
            results.Where(r => r.Well.GetFirstSample() == disabled).ToList().ForEach(r => r.Disabled = true);
            var average = bench.Run(new AverageSDCV(), new AverageSDCVStep(), Raw(bench, Kinetic(Filters(450, 620)), results));
            // Ordered by well, iteration and wavelength. S gives (1 + 3) / 2 = 2 at iteration 0
            // and 450, (2 + 2) / 2 = 2 at 620, and (5 + 9) / 2 = 7 at iteration 1. There are no
            // 620 readings for iteration 1.
            Assert.Equal("0:NaN 0:NaN 1:NaN 0:2 0:2 1:7", Values(bench, average, r => r.Iteration));
            Assert.True(Row(average, disabled).Disabled);

            var spectral = Raw(bench, Kinetic(new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 100 }), Results(bench, 400, 0, 0, 1, 2, 3, 4));
            Assert.Equal(Res.KineticSpectralDataNotSupported, Assert.Single(bench.Run(new AverageSDCV(), new AverageSDCVStep(), spectral).Errors).Message);
            var multipointStep = Filters(450);
            multipointStep.IsMultipoint = true;
            var multipoint = Raw(bench, multipointStep, Results(bench, 450, 0, 0, 1, 2, 3, 4));
            Assert.Equal(Res.MultipointDataNotSupported, Assert.Single(bench.Run(new AverageSDCV(), new AverageSDCVStep(), multipoint).Errors).Message);
        }

        [Fact]
        public void DebugResultDataListsEveryRowIncludingEmptyWells()
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            bench.NextWell();
            bench.AddSample("A", SampleType.Standard, 1, 2);
            // Wells: U 0–1 reading 1 and 3, the empty well 2 reading 9, and standard A 3 reading
            // 5.
            var raw = Raw(bench, Filters(450), Results(bench, 450, 0, 0, 1, 3, 9, 5));
            Func<DataTable, string, string> column = (table, name) => string.Join(" ", table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[name], CultureInfo.InvariantCulture)));

            var rows = raw.DebugResultData();

            // The table lists the empty well first with "-" as its name, then the standard, then
            // the unknowns, so its order differs from the well order.
            Assert.Equal("- A U U", column(rows, "SampleName"));
            Assert.Equal("9 5 1 3", column(rows, "C-value"));
            Assert.Equal("- Standard Unknown Unknown", column(rows, "SampleType"));
            var averages = bench.Run(new AverageSDCV(), new AverageSDCVStep(), raw).DebugResultData();
            // The averages table has no row for the empty well; A's single replicate gives SD NaN,
            // and U's 1 and 3 give √2.
            Assert.Equal("5 2", column(averages, "AVG"));
            Assert.Equal("NaN 1.4142135623730951", column(averages, "SD"));
        }
    }
}
