/*
 * Runs a raw 450 nm read, blank subtraction and a linear standard curve in sequence, feeding each
 * calculation the previous one's result, and checks that the unknown comes out at the
 * concentration its signal encodes.
 */
using System;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Xunit;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    public class EndToEndTests
    {
        [Fact]
        public void MeasurementBlankSubtractionAndLinearStandardCurveGiveTheConcentrations()
        {
            var bench = new Bench();
            var blank = bench.AddSample("Blank", SampleType.Blank);
            var standards = new[] { 1.0, 2.0, 4.0, 8.0 }.Select(c => bench.AddSample("S" + c, SampleType.Standard, concentration: c)).ToList();
            var unknown = bench.AddSample("U1", SampleType.Unknown, concentration: null, dilution: 1);
            // Every signal is 0.1 + 0.25 × concentration; the blank supplies only the 0.1 offset,
            // and the unknown uses concentration 3.
            Func<Sample, double> signal = s => s == blank ? 0.1 : s == unknown ? 0.1 + 0.25 * 3 : 0.1 + 0.25 * s.Concentration.Value;
            var measurement = new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 450 } } };

            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = bench.Results(w => signal(w.GetFirstSample()), 450) }, measurement);
            var blanked = bench.Run(new BlankSubtraction(), new Step(), raw);
            var curve = bench.Run(new StandardCurve(), new StandardCurveStep { FitType = CurveFitTypes.Linear, SampleGroups = { bench.Group } }, blanked);

            Assert.Empty(raw.Errors);
            Assert.Empty(blanked.Errors);
            // Blanking gives the unknown 0.85 - 0.1 = 0.75 and each standard 0.25c, so the linear
            // fit maps 0.75 back to 3.
            Assert.Equal(0.75, Bench.ValueOf(blanked.Item, unknown), 9);
            Assert.Empty(curve.Errors);
            Assert.Equal(3.0, Bench.ValueOf(curve.Item, unknown), 6);
        }
    }
}
