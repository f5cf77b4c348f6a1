/*
 * Base for reduction calculations: it adds the calculation type, taken from a ReductionStep when
 * parameters are retrieved, and exposes the layout's sample groups.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public abstract class ReductionBase : CalculationBase
    {
        public CalculationType CalculationType { get; set; }
        public List<SampleGroup> SampleGroups => PlateLayout.SampleGroups;

        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            // For any other step type, CalculationType keeps its previous value.
            if (!(Step is ReductionStep step))
                return;
            CalculationType = step.CalculationType;

        }
    }
}
