using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The steps of a protocol in the order they run; nesting is given by Step.Parent
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// List order is run order. StepsBefore and the PLC searches depend on it.
        /// </summary>
        public List<Step> Steps { get; set; } = new List<Step>();

        /// <summary>
        /// True when the measurement runs in a kinetic loop that holds one dispense step
        /// </summary>
        public bool IsInSingleDispenseLoop(Guid measurementStepId)
        {
            // Also false when the step id is unknown, when no kinetic loop encloses it, or when
            // the loop holds zero or several dispense steps.
            return GetLoopDispenseStep(measurementStepId) != null;
        }

        /// <summary>
        /// The iteration of the loop in which its dispense step dispenses
        /// </summary>
        public int GetDispenseIterationInSingleDispenseLoop(Guid measurementStepId)
        {
            // Call only when IsInSingleDispenseLoop is true; otherwise there is no dispense step
            // to read Iteration from.
            return GetLoopDispenseStep(measurementStepId).Iteration;
        }

        /// <summary>
        /// The last PLC measurement that runs before the measurement
        /// </summary>
        public PLCMeasurementStep FindAssociatedPlcMeasurementStep(Guid measurementStepId)
        {
            // Null when no PLC measurement precedes the step. An unknown id searches the whole
            // protocol.
            return StepsBefore(measurementStepId).OfType<PLCMeasurementStep>().LastOrDefault();
        }

        /// <summary>
        /// The PLC measurements of a single dispense loop: Item1 before the dispense, Item2 after it
        /// </summary>
        public Tuple<PLCMeasurementStep, PLCMeasurementStep> FindAssociatedPlcMeasurementSteps(Guid measurementStepId)
        {
            var dispense = GetLoopDispenseStep(measurementStepId);
            var before = StepsBefore(measurementStepId).ToList();
            // Expects a single dispense loop. If the measurement comes after the dispense, only
            // the steps before the measurement are searched.
            if (!before.Contains(dispense))
            {
                // the measurement comes before the dispense in the loop: its PLC measurements lie around the dispense
                before = Steps;
            }

            // Item1 is the last PLC step before the dispense, and Item2 is the last PLC step
            // between the dispense and the end of the searched list.
            var dispenseIndex = before.IndexOf(dispense);
            return Tuple.Create(
                before.Take(dispenseIndex).OfType<PLCMeasurementStep>().LastOrDefault(),
                before.Skip(dispenseIndex + 1).OfType<PLCMeasurementStep>().LastOrDefault());
        }

        private IEnumerable<Step> StepsBefore(Guid stepId)
        {
            // Excludes the step itself. If the id is absent, every step is returned.
            return Steps.TakeWhile(s => s.Id != stepId);
        }

        private DispenseStep GetLoopDispenseStep(Guid measurementStepId)
        {
            // Takes the nearest enclosing kinetic loop; the measurement step's own type is not
            // checked.
            var loop = Steps.FirstOrDefault(s => s.Id == measurementStepId)?.Parent;
            while (loop != null && !(loop is IKineticLoopStep))
            {
                loop = loop.Parent;
            }

            // A dispense counts at any depth inside the loop. With no loop, nothing matches and
            // the result is null.
            var dispenses = Steps.OfType<DispenseStep>().Where(d => IsInside(d, loop)).ToList();
            return loop != null && dispenses.Count == 1 ? dispenses[0] : null;
        }

        private static bool IsInside(Step step, Step ancestor)
        {
            // Only ancestors are walked, so a step is never inside itself.
            for (var parent = step.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
