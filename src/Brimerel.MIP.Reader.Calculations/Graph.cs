/*
 * Builds chart data for a graph step. RetrieveStepParameters copies the titles, well selection and
 * wavelengths from the step and marks the item as a Graph result. Calculate clears earlier errors
 * and runs GraphCalculationValidator. It then narrows a copy of the parent item's results to the
 * chosen wells and wavelengths, and hands that copy to GraphDataCreator, which sets Data.
 * Validation and creation errors collect in Errors, and each failure path returns false.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.StepCalculations.Graph;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class Graph : CalculationBase, IGraphCalculation
    {
        public Graph()
        {
            Data = new GraphCalculationData();
        }

        public IGraphCalculationData Data { get; private set; }

        private string GraphTitle { get; set; }
        private string XTitle { get; set; }
        private string YTitle { get; set; }
        private List<Well> Wells { get; set; }
        private int? ExcitationWavelength { get; set; }
        private int? EmissionWavelength { get; set; }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);

            // A direct cast, so a step of any other type throws InvalidCastException here.
            var graphStep = (GraphStep)Step;

            GraphTitle = graphStep.GraphTitle;
            XTitle = graphStep.XTitle;
            YTitle = graphStep.YTitle;
            Wells = graphStep.Wells;
            ExcitationWavelength = graphStep.ExcitationWavelength;
            EmissionWavelength = graphStep.EmissionWavelength;
            Item.SetResultDataType(ResultDataType.Graph, false);
        }

        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            Errors.Clear();

            if (!Validate())
            {
                return false; 
            }

            // With no parent item this yields null, and CreateData then returns false without
            // recording an error.
            var parent = GetFilteredParentItem();
            return CreateData(parent);
        }

        private bool CreateData(ResultItem parent)
        {
            if (parent == null)
            {
                return false;
            }

            ValidationError error = null;
            var dataCreator = new GraphDataCreator(PlateLayout);
            // Data is replaced even when an error comes back, so success requires both a non-null
            // result and no error.
            Data = dataCreator.CreateData(parent, out error);
            if (error != null)
            {
                // Tags the creator's error with this step so it can be traced to its source.
                error.StepId = Step.Id;
                Errors.Add(error);
            }

            return Data != null && error == null;
        }

        private bool Validate()
        {
            // The validator writes into a local list, which is copied to Errors only when
            // validation fails.
            List<ValidationError> errors = new List<ValidationError>();
            var validator = new GraphCalculationValidator();

            var result = validator.Validate(this, errors);
            if (!result)
            {
                Errors.AddRange(errors);
            }

            return result;
        }

        private ResultItem GetFilteredParentItem()
        {
            if (ParentItem == null)
            {
                return null;
            }

            var filter = new GraphResultFilter(PlateLayout);
            // The filter works on a clone, so ParentItem keeps its full result set.
            var parent = ParentItem.CloneWithoutResults();
            parent.ResultData = filter.Filter(ParentItem.ResultData, Wells, ExcitationWavelength, EmissionWavelength);
            return parent;
        }
    }
}
