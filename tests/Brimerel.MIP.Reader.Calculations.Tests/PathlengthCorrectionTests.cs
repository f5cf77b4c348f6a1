/*
 * Checks the pathlength correction calculation, which scales the 260 nm absorbance by a correction
 * and may turn it into a concentration. On a microplate the factor comes from a separate PLC
 * measurement at 975 and 900 nm together with the K factor. On a cuvette plate it comes from the
 * step's PathLength. Tests record any PLC measurement on the bench before the PLC calculation runs
 * on the raw absorbance item. The last test shows that a dispense inside a kinetic loop changes
 * which PLC measurement applies to later iterations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Xunit;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    public class PathlengthCorrectionTests
    {
        [Theory]
        [InlineData(true, "absorbance")]
        [InlineData(true, "default formula")]
        [InlineData(true, "custom formula")]
        [InlineData(true, "absorbance in sub calculations")]
        [InlineData(false, "absorbance")]
        [InlineData(false, "default formula")]
        [InlineData(false, "custom formula")]
        [InlineData(false, "absorbance in sub calculations")]
        public void PathlengthCorrectionGivesTheAbsorbanceAtOneCentimetreAndItsConcentration(bool cuvette, string mode)
        {
            // Every mode uses the same plate and readings; only the way the corrected absorbance
            // is reported changes.
            var step = new PathlengthCorrectionStep
            {
                SelectedWavelength = 260,
                PathLength = 5,
                KFactor = 0.18,
                CalculateConcentrations = mode != "absorbance",
                UseDefaultFormula = mode != "custom formula",
                UseAbsInSubCalculations = mode == "absorbance in sub calculations",
                FormulaFactor = 50,
                Unit = "ng/µl"
            };
            var rows = Run(cuvette, true, step);

            // There are six rows for the six wells, because the 280 nm readings produce no rows.
            Assert.Equal(6, rows.Count);
            Assert.Equal(new[] { "Blank", "Blank", "S1", "S1", "S2", "S2" }, rows.Select(r => r.Sample.Name));
            // On a cuvette each absorbance is doubled with PathLength 5 (0.55 → 1.1) and no blank
            // is subtracted. On a microplate the blank 0.055 is subtracted, then the result is
            // multiplied by 1 in even and by 0.5 in odd columns, e.g. S1 replicate 2 gives (0.56 −
            // 0.055) · 0.5 = 0.2525.
            var corrected = cuvette ? new[] { 0.1, 0.12, 1.1, 1.12, 2.1, 2.12 } : new[] { -0.005, 0.0025, 0.495, 0.2525, 0.995, 0.5025 };
            Assert.Equal(corrected, rows.Select(r => Math.Round(r.CorrectedAbs, 12)));
            // These match K / (A975 − A900): 0.18 / 0.18 = 1 and 0.18 / 0.36 = 0.5; cuvette rows
            // have no factor.
            Assert.Equal(cuvette ? Enumerable.Repeat(double.NaN, 6) : new[] { 1, 0.5, 1, 0.5, 1, 0.5 }, rows.Select(r => Math.Round(r.CorrectionFactor, 12)));
            // The blank value is the mean of the two blank wells, (0.05 + 0.06) / 2 = 0.055.
            Assert.All(rows, r => Assert.Equal(cuvette ? double.NaN : 0.055, Math.Round(r.BlankValue, 12)));
            Assert.Equal(cuvette ? Enumerable.Repeat(double.NaN, 6) : new[] { -0.005, 0.005, 0.495, 0.505, 0.995, 1.005 }, rows.Select(r => Math.Round(r.BlankedAbs, 12)));

            // The default formula multiplies by FormulaFactor 50, and the custom formula here
            // comes out as a division by it; blank rows get no concentration.
            var factor = mode == "custom formula" ? 1 / 50.0 : 50;
            var concentrations = corrected.Select((a, i) => mode == "absorbance" || i < 2 ? double.NaN : Math.Round(a * factor, 12)).ToArray();
            Assert.Equal(concentrations, rows.Select(r => Math.Round(r.CalculatedConcentration, 12)));
            // In absorbance mode or with UseAbsInSubCalculations, the row value stays the
            // corrected absorbance; otherwise it is the concentration, in the step's unit.
            Assert.Equal(mode == "absorbance" || mode.EndsWith("sub calculations") ? corrected : concentrations, rows.Select(r => Math.Round(r.Value.Value, 12)));
            Assert.All(rows, r => Assert.Equal(mode == "absorbance" ? string.Empty : "ng/µl", r.Value.Unit));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WithoutAPathLengthOrAPLCMeasurementTheAbsorbanceIsNotCorrected(bool cuvette)
        {
            // No PathLength is set, and with false Run records no PLC measurement, so neither
            // plate type has a factor and every result is NaN.
            var rows = Run(cuvette, false, new PathlengthCorrectionStep { SelectedWavelength = 260, KFactor = 0.18, CalculateConcentrations = true, UseDefaultFormula = true, FormulaFactor = 50 });

            Assert.Equal(6, rows.Count);
            Assert.All(rows, r => Assert.True(double.IsNaN(r.CorrectedAbs) && double.IsNaN(r.CalculatedConcentration) && double.IsNaN(r.Value.Value)));
        }

        [Fact]
        public void InASingleDispenseLoopTheCorrectionFactorChangesAfterTheDispense()
        {
            var bench = new Bench();
            bench.AddSample("Blank", SampleType.Blank, 1);
            bench.AddSample("S1", SampleType.Unknown, 1, dilution: 1);
            // Every well reads 0.04 at 900 nm and a975 at 975 nm, so 0.22 gives a difference of
            // 0.18 (factor 1) and 0.40 gives 0.36 (factor 0.5).
            Func<double, List<Result>> path = a975 => bench.Results(w => 0.04, 900).Concat(bench.Results(w => a975, 975)).ToList();
            bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = path(0.22) }, new PLCMeasurementStep());
            var loop = new KineticLoopStep();
            bench.Protocol.Steps.Add(loop);
            // Three iterations at 260 nm; S1 reads 0.55 and the blank reads 0.05, so the blanked
            // value is 0.5 in each iteration.
            var results = Enumerable.Range(0, 3).SelectMany(i => bench.Results(w => w.GetFirstSample().Name == "S1" ? 0.55 : 0.05, 260, 0, i)).ToList();
            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = results }, new PhotometricFilterMeasurementStep { Parent = loop, Filters = { new Filter { Wavelength = 260 } } });
            var dispense = new DispenseStep { Parent = loop, Iteration = 2 };
            bench.Protocol.Steps.Add(dispense);
            // This second PLC measurement is recorded after the dispense step has been added to
            // the protocol.
            bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = path(0.40) }, new PLCMeasurementStep());
            var plc = bench.Run(new PLC(), new PathlengthCorrectionStep { SelectedWavelength = 260, KFactor = 0.18 }, raw);
            Func<string> corrected = () => string.Join(" ", plc.Item.ResultData.Cast<PLCResultRow>().Where(r => r.Sample.Name == "S1").OrderBy(r => r.Iteration).Select(r => Math.Round(r.CorrectedAbs, 12)));

            // Iteration 0 keeps factor 1 and gives 0.5; iterations 1 and 2 use the measurement
            // taken after the dispense and give 0.5 · 0.5 = 0.25.
            Assert.Equal("0.5 0.25 0.25", corrected());
            Assert.False(plc.Item.ResultDataType.HasFlag(ResultDataType.LuminescenceSignal));

            bench.Protocol.Steps.Remove(dispense);
            // After the dispense is removed, the step parameters are retrieved from the tree again
            // and Calculate runs anew; every iteration then gets factor 1.
            plc.RetrieveStepParameters(bench.Tree);
            plc.Calculate();
            Assert.Equal("0.5 0.5 0.5", corrected());
        }

        /// <summary>
        /// Blank, S1 and S2 (two replicates, wells x = 0..5) at 260 nm (0.05, 0.55, 1.05, replicate 2 + 0.01) and 280 nm;
        /// on a microplate a PLC measurement before it gives A975 - A900 = 0.18 in even and 0.36 in odd columns
        /// </summary>
        private static List<PLCResultRow> Run(bool cuvette, bool withPathMeasurement, PathlengthCorrectionStep step)
        {
            var bench = new Bench();
            if (cuvette)
            {
                bench.Layout.DefaultPlateTemplate.Type = PlateTemplateType.Cuvette;
            }

            var absorbance = new Dictionary<Sample, double>
            {
                [bench.AddSample("Blank", SampleType.Blank)] = 0.05,
                [bench.AddSample("S1", SampleType.Unknown, dilution: 1)] = 0.55,
                [bench.AddSample("S2", SampleType.Unknown, dilution: 1)] = 1.05
            };
            if (!cuvette && withPathMeasurement)
            {
                // Even x gives 0.22 − 0.04 = 0.18 and odd x gives 0.40 − 0.04 = 0.36.
                var pathMeasurement = bench.Results(w => 0.04, 900).Concat(bench.Results(w => w.WellLocationX % 2 == 0 ? 0.22 : 0.40, 975)).ToList();
                bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = pathMeasurement }, new PLCMeasurementStep());
            }

            // Second replicates read 0.01 more than first replicates; every well reads 9 at 280
            // nm, a wavelength the step does not select.
            var results = bench.Results(w => absorbance[w.GetFirstSample()] + (w.Replicate.Name == "2" ? 0.01 : 0), 260).Concat(bench.Results(w => 9, 280)).ToList();
            var raw = bench.Run(new RawMeasurement(Tuple.Create(0, 0)) { Results = results }, new PhotometricFilterMeasurementStep { Filters = { new Filter { Wavelength = 260 }, new Filter { Wavelength = 280 } } });
            var plc = bench.Run(new PLC(), step, raw);

            Assert.Empty(plc.Errors);
            return plc.Item.ResultData.Cast<PLCResultRow>().ToList();
        }
    }
}
