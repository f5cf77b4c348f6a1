/*
 * Checks that a graph step can be drawn: its selected wells must exist in the plate layout and
 * hold a sample, and any wavelength it names must be one the result item was measured at. Validate
 * runs the well check first and the wavelength check only if the wells pass, so at most one
 * warning is added to the caller's list per call.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Graph
{
    /// <summary>
    /// GraphCalculationValidator
    /// </summary>
    public class GraphCalculationValidator
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public GraphCalculationValidator()
        {
        }

        /// <summary>
        /// Validates the given graph object
        /// </summary>
        /// <param name="graph">The generated graph object data</param>
        /// <param name="errors">The list of errors</param>
        /// <returns>Whether the graph object is valid or not</returns>
        public bool Validate(Calculations.Graph graph, List<ValidationError> errors)
        {
            // The step is cast directly, so a step of another type throws here instead of failing
            // validation.
            var step = (GraphStep)graph.Step;
            // The && short-circuits, so wavelengths are not checked while a well problem is
            // reported.
            return ValidateWells(step, graph.PlateLayout, errors)
                && ValidateWavelengths(step, graph.ParentItem.WavelengthInfo, errors);
        }

        private bool ValidateWells(GraphStep step, PlateLayout layout, List<ValidationError> errors)
        {
            var wells = step.Wells;
            var allWells = layout.GetAllWells();
            var wellNotFoundInPlateLayout = wells.FirstOrDefault(x => !allWells.Contains(x));
            var wellWithNoSample = wells.FirstOrDefault(x => x.GetFirstSample() == null);

            // Later checks overwrite earlier messages, so only one message survives: not-found
            // beats no-sample, which beats an empty selection. With zero wells both FirstOrDefault
            // calls return null, leaving only the empty-selection message.
            string message = null;

            if (wells.Count == 0)
            {
                message = string.Format(Calculations.Resources.Calculations.GraphWellMustBeSelected);
            }

            if (wellWithNoSample != null)
            {
                message = string.Format(Calculations.Resources.Calculations.GraphWellMustHaveSample, GetWellDescription(wellWithNoSample, layout));
            }

            if (wellNotFoundInPlateLayout != null)
            {
                message = string.Format(Calculations.Resources.Calculations.GraphWellNotFound, GetWellDescription(wellNotFoundInPlateLayout, layout));
            }

            if (string.IsNullOrEmpty(message))
            {
                return true;
            }

            var error = new ValidationError()
            {
                Category = ValidationErrorCategory.StepWarning,
                Severity = Severity.Warning,
                Property = "Wells",
                StepId = step.Id,
                Message = message
            };
            errors.Add(error);
            // A failure is reported with Warning severity, yet the method still returns false.
            return false;
        }

        private string GetWellDescription(Platform.Domain.Well well, Platform.Domain.PlateLayout layout)
        {
            // Without a default plate template, int.MaxValue is passed as the row count.
            var wellCountY = layout.DefaultPlateTemplate != null ? layout.DefaultPlateTemplate.WellCountY : int.MaxValue;
            return Platform.Common.CommonHelpers.GetWellAddress(well.WellLocationY, wellCountY, well.WellLocationX);
        }

        private bool ValidateWavelengths(GraphStep step, WavelengthInfo wlInfo, List<ValidationError> errors)
        {
            // A step with neither wavelength set accepts any measurement.
            if(!step.ExcitationWavelength.HasValue && !step.EmissionWavelength.HasValue) 
            {
                return true;
            }

            // A missing wavelength becomes 0, so an excitation-only step at 485 is matched as the
            // pair 485/0 and needs an entry with Em equal to 0.
            var pair = new WavelengthPair(step.ExcitationWavelength ?? 0, step.EmissionWavelength ?? 0);
            if (wlInfo.ToWavelengthPairList().Any(x => x.Ex == pair.Ex && x.Em == pair.Em))
            {
                return true;
            }

            // Produces "485nm/520nm" when both are set, or a single value such as "485nm"
            // otherwise.
            string wavelengthText = (step.ExcitationWavelength != null && step.EmissionWavelength != null)
                ? string.Format("{0}nm/{1}nm", step.ExcitationWavelength, step.EmissionWavelength)
                : string.Format("{0}nm", step.ExcitationWavelength ?? step.EmissionWavelength);

            // The error points at EmissionWavelength whenever emission is set, even if only
            // excitation fails to match.
            var error = new ValidationError()
            {
                Category = ValidationErrorCategory.StepWarning,
                Severity = Severity.Warning,
                Property = step.EmissionWavelength != null ? "EmissionWavelength" : "ExcitationWavelength",
                StepId = step.Id,
                Message = string.Format(Calculations.Resources.Calculations.GraphInvalidWavelength, wavelengthText)
            };
            errors.Add(error);
            return false;
        }
    }
}
