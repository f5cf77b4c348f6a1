/*
 * Builds a 12×8 plate with seven samples in duplicate, gives each well an absorbance result, and
 * defines a three-step protocol: measurement, blank subtraction, then a linear standard curve.
 * Each step is paired with its calculation in a result tree. The calculations run parent first,
 * and each child reads the result item its parent just filled. The program then prints raw and
 * blanked values per well, the curve equation with R², the unknowns' concentrations, and any
 * errors the calculations collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.Example
{
    /// <summary>
    /// Runs a small protocol as the reader program does: absorbance at 450 nm, blank subtraction and a linear standard curve
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Setting the invariant culture makes the ":0.000" formats below print '.' as the
            // decimal separator on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // Plate layout: one sample group with a blank, four standards and two unknowns, each in duplicate
            var group = new SampleGroup { Name = "Assay" };
            var template = new PlateTemplate { WellCountX = 12, WellCountY = 8 };
            var plate = new Plate { Name = "Plate 1", PlateNumber = 1, PlateTemplate = template };
            var layout = new PlateLayout { DefaultPlateTemplate = template, Plates = { plate }, SampleGroups = { group } };

            // Measured absorbance = 0.05 (blank) + 0.01 per concentration unit, replicates 0.002 apart
            var results = new List<Result>();
            var samples = new (string Name, SampleType Type, double? Concentration, double Absorbance)[]
            {
                ("Blank", SampleType.Blank, null, 0.05),
                ("Std 10", SampleType.Standard, 10, 0.15),
                ("Std 20", SampleType.Standard, 20, 0.25),
                ("Std 40", SampleType.Standard, 40, 0.45),
                ("Std 80", SampleType.Standard, 80, 0.85),
                ("Sample A", SampleType.Unknown, null, 0.35),
                ("Sample B", SampleType.Unknown, null, 0.65)
            };
            foreach (var s in samples)
            {
                var sample = new Sample { Name = s.Name, SampleType = s.Type, Concentration = s.Concentration, Dilution = 1, Groups = { group } };
                for (var replicate = 0; replicate < 2; replicate++)
                {
                    // Wells fill column by column: well index n goes to X = n / 8 and Y = n % 8.
                    // Index 8 is the first well of the second column, at X = 1, Y = 0.
                    var well = new Well { WellLocationX = plate.Wells.Count / template.WellCountY, WellLocationY = plate.Wells.Count % template.WellCountY };
                    well.Replicate = new Replicate { Name = (replicate + 1).ToString(), Sample = sample };
                    plate.Wells.Add(well);
                    // Replicate 0 gets −0.001 and replicate 1 gets +0.001, so the pair averages to
                    // the listed value. Std 10, for example, gives 0.149 and 0.151.
                    results.Add(new Result { Well = well, ExcitationWavelength = 450, MeasurementValue = s.Absorbance + (replicate == 0 ? -0.001 : 0.001) });
                }
            }

            // Protocol: a photometric measurement with blank subtraction and a standard curve under it
            var measurement = new PhotometricFilterMeasurementStep { Name = "Absorbance 450 nm", Filters = { new Filter { Wavelength = 450 } } };
            // The Parent links chain measurement → blank subtraction → standard curve. This is the
            // same order as the tree built below.
            var blankStep = new Step { Name = "Blank subtraction", Parent = measurement };
            // The curve is fitted per sample group, and its fit is read back by group.Id after the
            // run.
            var curveStep = new StandardCurveStep { Name = "Standard curve", Parent = blankStep, FitType = CurveFitTypes.Linear, SampleGroups = { group } };
            var protocol = new Protocol { Steps = { measurement, blankStep, curveStep } };

            // The result tree holds one node per step with its calculation
            var raw = new RawMeasurement(Tuple.Create(0, 0)) { Results = results };
            var blanked = new BlankSubtraction();
            var curve = new StandardCurve();
            var tree = new ResultTree();
            tree.Root.Add(measurement, raw).Add(blankStep, blanked).Add(curveStep, curve);

            // Each calculation in tree order: a parent before its children
            Run(raw, measurement, null, layout, protocol, tree);
            Run(blanked, blankStep, raw.Item, layout, protocol, tree);
            Run(curve, curveStep, blanked.Item, layout, protocol, tree);

            Console.WriteLine("Sample     Well  Absorbance  Blanked");
            foreach (var row in blanked.Item.ResultData)
            {
                // Single expects exactly one raw row per well, and each well received exactly one
                // result above.
                var rawRow = raw.Item.ResultData.Single(r => r.Well == row.Well);
                // The address takes the row from Y and the column from X. Sample B's second
                // replicate, well index 13 at X = 1, Y = 5, prints as "F2".
                Console.WriteLine($"{row.Sample.Name,-10} {CommonHelpers.GetWellAddress(row.Well.WellLocationY, template.WellCountY, row.Well.WellLocationX),-5} {rawRow.Value.Value,10:0.000}  {row.Value.Value,7:0.000}");
            }

            // Fits are keyed by sample group Id; this layout has one group.
            var fit = curve.CurveFits[group.Id];
            Console.WriteLine();
            Console.WriteLine($"Standard curve: {fit.EquationString}   R² = {fit.RSquared:0.0000}");
            Console.WriteLine();
            Console.WriteLine("Sample     Well  Concentration");
            // Only Sample A and Sample B are printed here; the blank and the standards are
            // filtered out.
            foreach (var row in curve.Item.ResultData.Where(r => r.Sample.SampleType == SampleType.Unknown))
            {
                Console.WriteLine($"{row.Sample.Name,-10} {CommonHelpers.GetWellAddress(row.Well.WellLocationY, template.WellCountY, row.Well.WellLocationX),-5} {row.Value.Value,13:0.00}");
            }

            // Errors are listed in step order: measurement, then blank subtraction, then curve.
            foreach (var error in raw.Errors.Concat(blanked.Errors).Concat(curve.Errors))
            {
                Console.WriteLine($"Error: {error.Message}");
            }
        }

        /// <summary>
        /// The four inputs are assigned before Initialize, and the step parameters are read from
        /// the tree before Calculate. Every step in this example follows that sequence.
        /// </summary>
        private static void Run(CalculationBase calculation, Step step, ResultItem parentItem, PlateLayout layout, Protocol protocol, ResultTree tree)
        {
            calculation.Step = step;
            calculation.ParentItem = parentItem;
            calculation.PlateLayout = layout;
            calculation.Protocol = protocol;
            calculation.Initialize();
            calculation.RetrieveStepParameters(tree);
            calculation.Calculate();
        }
    }
}
