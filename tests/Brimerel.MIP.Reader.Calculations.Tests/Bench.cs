/*
 * Sets up one plate with 12×8 wells and a default group, adds samples whose replicates take
 * consecutive wells, makes one Result per well, and runs calculations by adding them to a
 * ResultTree under the node of their parent calculation. Run finds the parent's node by reference
 * in this bench's tree, so the parent must be a calculation that was run on the same bench.
 * Results covers only the wells that exist when it is called, so samples have to be added before
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.Tests
{
    /// <summary>
    /// Builds a plate layout, measured results and the result tree, and runs calculations as the reader program does
    /// </summary>
    internal class Bench
    {
        /// <summary>
        /// Index of the next free well; it only grows, so each call to NextWell returns a new well.
        /// </summary>
        private int _nextWell;

        public Bench()
        {
            // 12 columns by 8 rows; NextWell uses the same 12 to split its index into a column and
            // a row.
            Layout = new PlateLayout { DefaultPlateTemplate = new PlateTemplate { WellCountX = 12, WellCountY = 8 } };
            Plate = new Plate { Name = "Plate 1", PlateNumber = 1, PlateTemplate = Layout.DefaultPlateTemplate };
            Layout.Plates.Add(Plate);
            Group = AddGroup("Group 1");
        }

        public PlateLayout Layout { get; }
        public Plate Plate { get; }
        public SampleGroup Group { get; }
        public ResultTree Tree { get; } = new ResultTree();
        public Protocol Protocol { get; } = new Protocol();

        public SampleGroup AddGroup(string name)
        {
            var group = new SampleGroup { Name = name };
            Layout.SampleGroups.Add(group);
            return group;
        }

        /// <summary>
        /// A sample in the given groups (default: Group) with one well per replicate, placed row by row
        /// </summary>
        public Sample AddSample(string name, SampleType type, int replicates = 2, double? concentration = null, double? dilution = null, params SampleGroup[] groups)
        {
            var sample = new Sample
            {
                Name = name,
                SampleType = type,
                Concentration = concentration,
                Dilution = dilution,
                Groups = groups.Length == 0 ? new List<SampleGroup> { Group } : groups.ToList()
            };
            for (var i = 0; i < replicates; i++)
            {
                // Replicates are named "1", "2", … in the order of their wells; ValueOf and the
                // tests find rows by these names.
                NextWell().Replicate = new Replicate { Name = (i + 1).ToString(), Sample = sample };
            }

            return sample;
        }

        public Well NextWell()
        {
            // Fills the plate row by row. Example: index 13 gives column 1 of row 1, the second
            // well of the second row.
            var well = new Well { WellLocationX = _nextWell % 12, WellLocationY = _nextWell / 12 };
            _nextWell++;
            Plate.Wells.Add(well);
            return well;
        }

        public IEnumerable<Well> WellsOf(Sample sample)
        {
            return Plate.Wells.Where(w => w.GetFirstSample() == sample);
        }

        /// <summary>
        /// One result per well with the value given for the well
        /// </summary>
        public List<Result> Results(Func<Well, double> value, int ex = 0, int em = 0, int iteration = 0)
        {
            // Every well on the plate gets a result, whichever sample or group it belongs to.
            // RelativeMeasurementTime is iteration × 100, so iteration 2 gives 200.
            return Plate.Wells.Select(w => new Result
            {
                Well = w,
                MeasurementValue = value(w),
                ExcitationWavelength = ex,
                EmissionWavelength = em,
                Iteration = iteration,
                RelativeMeasurementTime = iteration * 100
            }).ToList();
        }

        /// <summary>
        /// Sets the step and its inputs, adds the node under the parent's node and calls Initialize, RetrieveStepParameters and Calculate
        /// </summary>
        public T Run<T>(T calculation, Step step, CalculationBase parent = null) where T : CalculationBase
        {
            // A calculation without a parent goes under the root node, whose Step is null.
            var parentNode = parent == null ? Tree.Root : Node(parent);
            // Under the root, step.Parent keeps whatever value it already had.
            step.Parent = parentNode.Step ?? step.Parent;
            Protocol.Steps.Add(step);
            calculation.Step = step;
            calculation.ParentItem = parent?.Item;
            calculation.PlateLayout = Layout;
            calculation.Protocol = Protocol;
            // The node is added before RetrieveStepParameters receives the tree, so the tree
            // already holds this calculation's own node when the calculation reads it.
            parentNode.Add(step, calculation);
            calculation.Initialize();
            calculation.RetrieveStepParameters(Tree);
            calculation.Calculate();
            return calculation;
        }

        public ResultTreeNode Node(CalculationBase calculation)
        {
            // Matches by reference and returns the first match, parents before children; it
            // returns null when the calculation is not in this tree.
            return Tree.TraverseTree(n => n.Calculation == calculation ? n : null);
        }

        public static double ValueOf(ResultItem item, Sample sample, string replicate = "1")
        {
            // Single throws when no row, or more than one row, matches the sample and replicate.
            return item.ResultData.Single(r => r.Sample == sample && r.ReplicateString == replicate).Value.Value;
        }
    }
}
