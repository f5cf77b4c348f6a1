/*
 * Step queries that walk up the Parent chain, and display texts for QC subjects and result units.
 */
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    public static class StepExtensions
    {
        /// <summary>
        /// True for the steps that produce results: measurements and calculations
        /// </summary>
        public static bool IsResultStep(this Step step)
        {
            // KineticLoopStep and DispenseStep derive straight from Step, so they are not result
            // steps.
            return step is MeasurementStep || step is CalculationStep;
        }

        public static bool HasMultipointMeasurementAsAncestorOrSelf(this Step step)
        {
            // Every ancestor is checked, not only the nearest measurement, so a step under any
            // multipoint measurement counts; a null step gives false.
            for (; step != null; step = step.Parent)
            {
                if (step is MeasurementStep measurement && measurement.IsMultipoint)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The technology of the measurement that the step is or lies under
        /// </summary>
        public static MeasurementSuperTechnologyType GetTechnologyType(this Step step)
        {
            // Unlike the multipoint check, the nearest measurement wins: a step under a TRF filter
            // measurement reports TimeResolvedFluorometric.
            for (; step != null; step = step.Parent)
            {
                if (step is MeasurementStep measurement)
                {
                    return measurement.TechnologyType;
                }
            }

            // Base is returned for a null step or for a chain with no measurement.
            return MeasurementSuperTechnologyType.Base;
        }
    }

    public static class EnumTexts
    {
        public static string Translate(this QCSubject subject)
        {
            switch (subject)
            {
                case QCSubject.TwoSampleAbsDiff:
                    return "Difference";
                case QCSubject.AverageValue:
                    return "Average";
                case QCSubject.StandardDeviationValue:
                    return "SD";
                case QCSubject.CoefficientOfVariation:
                    return "CV%";
                case QCSubject.ResultSample:
                    return "Sample";
                case QCSubject.WellSampleValue:
                    return "Well";
                case QCSubject.R2:
                    return "R²";
                default:
                    // Value and Order have no text of their own and show their enum names.
                    return subject.ToString();
            }
        }

        public static string GetString(this ResultUnit unit)
        {
            // Empty becomes an empty string; any other unit becomes its enum name.
            return unit == ResultUnit.Empty ? string.Empty : unit.ToString();
        }
    }
}
