using System;
using System.Collections.Generic;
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
        /// One result per well in the order the wells were placed, at the given wavelengths and iteration
        /// </summary>
        internal static List<Result> Results(Bench bench, int ex, int em, int iteration, params double[] values)
        {
            return bench.Results(w => values[bench.Plate.Wells.IndexOf(w)], ex, em, iteration);
        }

        internal static RawMeasurement Raw(Bench bench, Step step, List<Result> results)
        {
            return bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = results }, step);
        }

        private static ResultRow Row(CalculationBase calculation, Sample sample, string replicate = "1", int iteration = 0, int ex = 450)
        {
            return calculation.Item.ResultData.Single(r => r.Sample == sample && r.ReplicateString == replicate && r.Iteration == iteration && r.ExcitationWavelength == ex);
        }

        [Fact]
        public void RawMeasurementMakesOneRowPerWellWithItsSampleAndMeasurement()
        {
            var bench = new Bench();
            var blank = bench.AddSample("B", SampleType.Blank);
            var standard = bench.AddSample("S", SampleType.Standard, 2, 5);
            var unknown = bench.AddSample("U", SampleType.Unknown, 2, dilution: 2);
            var control = bench.AddSample("C", SampleType.Control, 1, dilution: 3);
            bench.NextWell();
            var results = Results(bench, 450, 0, 0, 0.1, 0.3, 1.0, 1.2, 2.0, 2.2, 0.5, 0.05);
            results.ForEach(r => r.RelativeMeasurementTime = 500);
            results[5].Saturation = true;
            var step = new PhotometricFilterMeasurementStep { UseTransmittance = true, Filters = { new Filter { Wavelength = 450 } } };

            var raw = bench.Run(new RawMeasurement(Tuple.Create(200, 0)) { Results = results }, step);

            Assert.Empty(raw.Errors);
            Assert.Equal(8, raw.Item.ResultData.Count);
            Assert.All(raw.Item.ResultData, r => Assert.IsType<PhotometricResultRow>(r));
            var u2 = (PhotometricResultRow)Row(raw, unknown, "2");
            Assert.Equal(new[] { 2.2, 2.2, 2.2, 2, 300, 450, 0, 0 }, new[] { u2.Value.Value, u2.Absorbance, u2.ParentValue, u2.DilutionFactor, u2.MeasurementTime, u2.ExcitationWavelength, u2.EmissionWavelength, u2.Iteration });
            Assert.Equal(Math.Pow(10, -0.2), u2.Transmittance.Value, 12);
            Assert.True(u2.Saturated);
            Assert.True(double.IsNaN(u2.Concentration));
            Assert.Equal(results[5].Id, u2.ResultId);
            Assert.Same(bench.Plate, u2.Plate);
            Assert.Equal(new[] { bench.Group }, u2.SampleGroups);
            Assert.Equal(5, Row(raw, standard).Concentration);
            Assert.True(double.IsNaN(Row(raw, standard).DilutionFactor));
            Assert.Equal(3, Row(raw, control).DilutionFactor);
            Assert.True(double.IsNaN(Row(raw, blank, "2").DilutionFactor));
            var empty = raw.Item.ResultData.Single(r => r.Well == bench.Plate.Wells[7]);
            Assert.Null(empty.Sample);
            Assert.Null(empty.Replicate);
            Assert.Empty(empty.SampleGroups);
            Assert.Equal(0.05, empty.Value.Value);
            var pair = raw.Item.WavelengthInfo.GetDefaultSingleWavelengthPair();
            Assert.Equal((450, 0), (pair.Ex, pair.Em));
            Assert.False(raw.Item.IsMultiWavelength || raw.Item.IsSpectral || raw.Item.IsKinetic || raw.Item.IsMultipoint);
            Assert.Equal(MeasurementSuperTechnologyType.Photometric, raw.Item.TechnologyType);
            Assert.Equal(ResultDataType.Absorbance, raw.Item.ResultDataType);
        }

        [Fact]
        public void RawMeasurementTakesWavelengthsAndFlagsFromTheMeasurementStep()
        {
            var bench = new Bench();
            var unknown = bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            Func<Step, List<Result>, RawMeasurement> run = (step, results) => Raw(bench, step, results);
            Func<RawMeasurement, (int, int)[]> pairs = raw => raw.Item.WavelengthInfo.ToWavelengthPairList().Select(p => (p.Ex, p.Em)).ToArray();

            var twoFilters = run(new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 }, new Filter { Wavelength = 620 } } },
                Results(bench, 450, 0, 0, 1, 2).Concat(Results(bench, 620, 0, 0, 3, 4)).ToList());
            Assert.True(twoFilters.Item.IsMultiWavelength);
            Assert.Equal(new[] { (450, 0), (620, 0) }, pairs(twoFilters));
            var at620 = (PhotometricResultRow)Row(twoFilters, unknown, "2", ex: 620);
            Assert.Equal(4, at620.Absorbance);
            Assert.Null(at620.Transmittance);

            var spectrum = run(new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 500, StepSize = 50 }, Results(bench, 400, 0, 0, 1, 2));
            Assert.True(spectrum.Item.IsSpectral && spectrum.Item.WavelengthInfo.IsExcitationSpectrum);
            Assert.Equal((400, 500), (spectrum.Item.WavelengthInfo.ExcitationSpectrum.Start, spectrum.Item.WavelengthInfo.ExcitationSpectrum.End));
            Assert.Equal(WavelengthFormat.Absorption, spectrum.Item.WavelengthInfo.WavelengthFormat);

            var fluo = run(new FluorometricFilterMeasurementStep { Filters = { new FilterPair { ExcitationWavelength = 485, EmissionWavelength = 535 } } }, Results(bench, 485, 535, 0, 1, 2));
            Assert.Equal(new[] { (485, 535) }, pairs(fluo));
            Assert.Equal(MeasurementSuperTechnologyType.Fluorometric, fluo.Item.TechnologyType);
            Assert.IsType<ResultRow>(Row(fluo, unknown, ex: 485));
            Assert.Equal(535, Row(fluo, unknown, ex: 485).EmissionWavelength);

            var fluoMulti = run(new FluorometricMultiWLMeasurementStep { Wavelengths = { new FilterPair { ExcitationWavelength = 485, EmissionWavelength = 535 }, new FilterPair { ExcitationWavelength = 530, EmissionWavelength = 590 } } },
                Results(bench, 485, 535, 0, 1, 2).Concat(Results(bench, 530, 590, 0, 3, 4)).ToList());
            Assert.True(fluoMulti.Item.IsMultiWavelength);
            Assert.Equal(new[] { (485, 535), (530, 590) }, pairs(fluoMulti));

            var lumi = run(new LuminometricMeasurementStep { Normal = true }, Results(bench, 0, 0, 0, 1, 2));
            Assert.Empty(pairs(lumi));
            Assert.Equal(MeasurementSuperTechnologyType.Luminometric, lumi.Item.TechnologyType);
            var lumiFilter = run(new LuminometricMeasurementStep { Filters = { new Filter { Wavelength = 560 } } }, Results(bench, 0, 560, 0, 1, 2));
            Assert.Equal(new[] { (0, 560) }, pairs(lumiFilter));

            var kineticResults = Results(bench, 450, 0, 0, 1, 2).Concat(Results(bench, 450, 0, 1, 3, 4)).ToList();
            var kinetic = run(new PhotometricFilterMeasurementStep { Parent = new KineticLoopStep(), Filters = { new Filter { Wavelength = 450 } } }, kineticResults);
            Assert.True(kinetic.Item.IsKinetic);
            Assert.False(kinetic.Item.IsMultipoint);
            Assert.Equal(new[] { 2.0, 4.0 }, new[] { 0, 1 }.Select(i => Row(kinetic, unknown, "2", i).Value.Value));
            Assert.Equal(100, Row(kinetic, unknown, "2", 1).MeasurementTime);

            var pointResults = Results(bench, 450, 0, 0, 1, 2);
            pointResults[1].WellPointX = 3;
            pointResults[1].WellPointY = 2;
            var multipoint = run(new PhotometricFilterMeasurementStep { IsMultipoint = true, Filters = { new Filter { Wavelength = 450 } } }, pointResults);
            Assert.True(multipoint.Item.IsMultipoint);
            Assert.False(multipoint.Item.IsKinetic);
            Assert.Equal((3, 2), (Row(multipoint, unknown, "2").WellPointX, Row(multipoint, unknown, "2").WellPointY));
        }

        [Fact]
        public void BlankSubtractionSubtractsTheMeanOfTheValidBlanksOfTheSampleGroupAndSpecificBlanks()
        {
            var bench = new Bench();
            var g2 = bench.AddGroup("Group 2");
            var blank1 = bench.AddSample("B1", SampleType.Blank, 2);
            var blank2 = bench.AddSample("B2", SampleType.Blank, 4, groups: g2);
            var u1 = bench.AddSample("U1", SampleType.Unknown, 2, dilution: 1);
            var u2 = bench.AddSample("U2", SampleType.Unknown, 2, dilution: 1, groups: g2);
            var specificBlank = bench.AddSample("SB", SampleType.Blank, 2);
            specificBlank.IsSpecificBlank = true;
            var u3 = bench.AddSample("U3", SampleType.Unknown, 1, dilution: 1);
            u3.SpecificBlank = specificBlank;
            bench.NextWell();
            var results = Results(bench, 450, 0, 0, 0.1, 0.3, 0.5, 0.5, 9, 9, 1.2, 1.5, 2.5, 3.0, 0.4, 0.6, 2.5, 7);
            results[4].Disabled = true;
            results[5].Saturation = true;
            results[7].Disabled = true;
            var raw = Raw(bench, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } }, results);

            var blanked = bench.Run(new BlankSubtraction(), new Step(), raw);

            Assert.Empty(blanked.Errors);
            Assert.Equal(13, blanked.Item.ResultData.Count);
            Assert.All(blanked.Item.ResultData, r => Assert.IsType<BlankSubtractionResultRow>(r));
            Assert.Equal(new[] { 1.0, 0.2, 1.2 }, new[] { Row(blanked, u1).Value.Value, ((BlankSubtractionResultRow)Row(blanked, u1)).BlankValue, Row(blanked, u1).ParentValue }, new Tolerance());
            Assert.True(double.IsNaN(Row(blanked, u1, "2").Value.Value));
            Assert.Equal(new[] { 2.0, 2.5, -0.1, 0.0 }, new[] { Row(blanked, u2).Value.Value, Row(blanked, u2, "2").Value.Value, Row(blanked, blank1).Value.Value, Row(blanked, blank2).Value.Value }, new Tolerance());
            Assert.Equal(new[] { 2.0, 0.5 }, new[] { Row(blanked, u3).Value.Value, ((BlankSubtractionResultRow)Row(blanked, u3)).BlankValue }, new Tolerance());
            Assert.Equal(new[] { 0.0, 0.6 }, new[] { Row(blanked, specificBlank, "2").Value.Value, ((BlankSubtractionResultRow)Row(blanked, specificBlank, "2")).BlankValue }, new Tolerance());
            Assert.Equal(ResultDataType.Absorbance | ResultDataType.BlankSubtraction, blanked.Item.ResultDataType);
        }

        [Fact]
        public void BlankSubtractionKeepsIterationsWavelengthsGroupsAndSpecificBlanksApart()
        {
            var bench = new Bench();
            var g2 = bench.AddGroup("Group 2");
            var blank = bench.AddSample("B", SampleType.Blank, 2);
            var unknown = bench.AddSample("U", SampleType.Unknown, 1, dilution: 1);
            var filter = new Filter { Wavelength = 450 };
            var kinetic = Raw(bench, new PhotometricFilterMeasurementStep { Parent = new KineticLoopStep(), Filters = { filter } },
                Results(bench, 450, 0, 0, 0.1, 0.3, 1).Concat(Results(bench, 450, 0, 1, 0.5, 0.7, 2)).ToList());
            var blankedKinetic = bench.Run(new BlankSubtraction(), new Step(), kinetic);
            Assert.Equal(new[] { 0.8, 1.4 }, new[] { 0, 1 }.Select(i => Row(blankedKinetic, unknown, iteration: i).Value.Value), new Tolerance());
            var twoFilters = Raw(bench, new PhotometricFilterMeasurementStep { Filters = { filter, new Filter { Wavelength = 620 } } },
                Results(bench, 450, 0, 0, 0.1, 0.3, 1).Concat(Results(bench, 620, 0, 0, 1, 1, 3)).ToList());
            var blankedTwoFilters = bench.Run(new BlankSubtraction(), new Step(), twoFilters);
            Assert.Equal(new[] { 0.8, 2.0 }, new[] { 450, 620 }.Select(ex => Row(blankedTwoFilters, unknown, ex: ex).Value.Value), new Tolerance());
            var spectral = Raw(bench, new PhotometricSpectrumMeasurementStep { Parent = new KineticLoopStep(), StartWavelength = 400, EndWavelength = 500, StepSize = 100 }, Results(bench, 400, 0, 0, 0.1, 0.3, 1));
            var blankedSpectral = bench.Run(new BlankSubtraction(), new Step(), spectral);
            Assert.Equal(Res.KineticSpectralDataNotSupported, Assert.Single(blankedSpectral.Errors).Message);

            bench = new Bench();
            g2 = bench.AddGroup("Group 2");
            bench.AddSample("B1", SampleType.Blank, 1);
            bench.AddSample("B2", SampleType.Blank, 1, groups: g2);
            var both = bench.AddSample("U", SampleType.Unknown, 1, dilution: 1, groups: new[] { bench.Group, g2 });
            var partly = bench.AddSample("SB1", SampleType.Blank, 2);
            var none = bench.AddSample("SB2", SampleType.Blank, 2);
            var u3 = bench.AddSample("U3", SampleType.Unknown, 1, dilution: 1);
            var u4 = bench.AddSample("U4", SampleType.Unknown, 1, dilution: 1);
            partly.IsSpecificBlank = none.IsSpecificBlank = true;
            u3.SpecificBlank = partly;
            u4.SpecificBlank = none;
            var results = Results(bench, 450, 0, 0, 0.2, 0.4, 1.0, 0.4, 0.6, 5, 5, 2.5, 2.5);
            results[3].Disabled = results[5].Saturation = results[6].Saturation = true;
            var blanked = bench.Run(new BlankSubtraction(), new Step(), Raw(bench, new PhotometricFilterMeasurementStep { Filters = { filter } }, results));
            Assert.Equal(new[] { 0.7, 1.9, 0.6, 2.5, 0.0 }, new[] { Row(blanked, both).Value.Value, Row(blanked, u3).Value.Value, ((BlankSubtractionResultRow)Row(blanked, u3)).BlankValue, Row(blanked, u4).Value.Value, ((BlankSubtractionResultRow)Row(blanked, u4)).BlankValue }, new Tolerance());
        }

        [Fact]
        public void DilutionCorrectionMultipliesUnknownsByTheirDilutionFactor()
        {
            var bench = new Bench();
            var standard = bench.AddSample("S", SampleType.Standard, 2, 4);
            var unknown = bench.AddSample("U", SampleType.Unknown, 2, dilution: 4);
            var control = bench.AddSample("C", SampleType.Control, 1, dilution: 3);
            var results = Results(bench, 450, 0, 0, 0.8, 0.9, 0.5, 0.25, 0.6);
            var raw = Raw(bench, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } }, results);

            var corrected = bench.Run(new DilutionCorrection(), new Step(), raw);

            Assert.Empty(corrected.Errors);
            Assert.Equal(new[] { 2.0, 1.0, 0.8, 0.9, 0.6 }, new[] { Row(corrected, unknown).Value.Value, Row(corrected, unknown, "2").Value.Value, Row(corrected, standard).Value.Value, Row(corrected, standard, "2").Value.Value, Row(corrected, control).Value.Value });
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
            bench.AddSample("U2", SampleType.Unknown, 1, dilution: dilution);
            var raw = Raw(bench, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } }, Results(bench, 450, 0, 0, 1, 2, 3));

            var corrected = bench.Run(new DilutionCorrection(), new Step(), raw);

            Assert.False(corrected.Calculate());
            Assert.Equal(Res.DilutionCorrectionInvalidDilutionFactor, Assert.Single(corrected.Errors).Message);
            Assert.Empty(corrected.Item.ResultData);
        }

        [Fact]
        public void AverageSDCVGivesAverageSDAndCVOfTheValidReplicatesPerSample()
        {
            var bench = new Bench();
            var s1 = bench.AddSample("S1", SampleType.Unknown, 3, dilution: 1);
            var s2 = bench.AddSample("S2", SampleType.Unknown, 2, dilution: 1);
            var s3 = bench.AddSample("S3", SampleType.Unknown, 3, dilution: 1);
            var results = Results(bench, 450, 0, 0, 1, 2, 3, 4, 6, 10, 20, 14);
            results[6].Disabled = true;
            var raw = Raw(bench, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } }, results);

            var average = bench.Run(new AverageSDCV(), new AverageSDCVStep(), raw);

            Assert.Empty(average.Errors);
            Assert.Equal(3, average.Item.ResultData.Count);
            Func<Sample, double[]> stats = s => average.Item.ResultData.OfType<AverageRowSDCVResultRow>().Where(r => r.Sample == s).Select(r => new[] { r.Value.Value, r.AVG, r.SD, r.CV }).Single();
            Assert.Equal(new[] { 2, 2, 1, 50.0 }, stats(s1), new Tolerance());
            Assert.Equal(new[] { 5, 5, Math.Sqrt(2), 100 * Math.Sqrt(2) / 5 }, stats(s2), new Tolerance());
            Assert.Equal(new[] { 12, 12, Math.Sqrt(8), 100 * Math.Sqrt(8) / 12 }, stats(s3), new Tolerance());
            Assert.True(average.Item.ResultDataType.HasFlag(ResultDataType.XRepeat | ResultDataType.C));
        }

        [Fact]
        public void AverageSDCVAveragesPerIterationAndWavelengthAndRejectsKineticSpectralAndMultipointData()
        {
            var bench = new Bench();
            var sample = bench.AddSample("S", SampleType.Unknown, 2, dilution: 1);
            var disabled = bench.AddSample("D", SampleType.Unknown, 2, dilution: 1);
            var filter = new Filter { Wavelength = 450 };
            var kineticResults = Results(bench, 450, 0, 0, 1, 3, 7, 7).Concat(Results(bench, 450, 0, 1, 5, 9, 7, 7)).Concat(Results(bench, 620, 0, 0, 2, 2, 7, 7)).ToList();
            kineticResults.Where(r => r.Well.GetFirstSample() == disabled).ToList().ForEach(r => r.Disabled = true);
            var kinetic = Raw(bench, new PhotometricFilterMeasurementStep { Parent = new KineticLoopStep(), Filters = { filter, new Filter { Wavelength = 620 } } }, kineticResults);
            var average = bench.Run(new AverageSDCV(), new AverageSDCVStep(), kinetic);
            Assert.Equal(new[] { 2.0, 7.0, 2.0 }, new[] { (0, 450), (1, 450), (0, 620) }.Select(k => Row(average, sample, iteration: k.Item1, ex: k.Item2).Value.Value));
            var allDisabled = Row(average, disabled);
            Assert.True(allDisabled.Disabled && double.IsNaN(allDisabled.Value.Value));

            var spectral = Raw(bench, new PhotometricSpectrumMeasurementStep { Parent = new KineticLoopStep(), StartWavelength = 400, EndWavelength = 500, StepSize = 100 }, Results(bench, 400, 0, 0, 1, 2, 3, 4));
            Assert.Equal(Res.KineticSpectralDataNotSupported, Assert.Single(bench.Run(new AverageSDCV(), new AverageSDCVStep(), spectral).Errors).Message);
            var multipoint = Raw(bench, new PhotometricFilterMeasurementStep { IsMultipoint = true, Filters = { filter } }, Results(bench, 450, 0, 0, 1, 2, 3, 4));
            Assert.Equal(Res.MultipointDataNotSupported, Assert.Single(bench.Run(new AverageSDCV(), new AverageSDCVStep(), multipoint).Errors).Message);
        }

        [Fact]
        public void DebugResultDataListsEveryRowIncludingEmptyWells()
        {
            var bench = new Bench();
            bench.AddSample("U", SampleType.Unknown, 2, dilution: 1);
            bench.NextWell();
            bench.AddSample("A", SampleType.Standard, 1, 2);
            var raw = Raw(bench, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } }, Results(bench, 450, 0, 0, 1, 3, 9, 5));

            var table = raw.DebugResultData();

            Assert.Equal(4, table.Rows.Count);
            Assert.Equal(new object[] { "-", "A", "U", "U" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["SampleName"]));
            Assert.Equal(new object[] { 9.0, 5.0, 1.0, 3.0 }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["C-value"]));
            Assert.Equal(new object[] { "-", "Standard", "Unknown", "Unknown" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["SampleType"]));
            var average = bench.Run(new AverageSDCV(), new AverageSDCVStep(), raw).DebugResultData();
            Assert.Equal(new object[] { 5.0, 2.0 }, average.Rows.Cast<System.Data.DataRow>().Select(r => r["AVG"]));
            Assert.Equal(Math.Sqrt(2), (double)average.Rows[1]["SD"], 12);
        }

        internal class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) < 1e-9 || (double.IsNaN(x) && double.IsNaN(y));
            }

            public int GetHashCode(double value)
            {
                return 0;
            }
        }
    }
}
