/*
 * Settings of the calculation steps of a reader protocol, each a Step subclass that holds only
 * data. Every class here derives from CalculationStep, so IsResultStep counts each as producing
 * results, and HasStepTypeAsAncestorOrSelf(typeof(CalculationStep)) matches them and any step
 * nested under them. Most settings are nullable, so a step can leave a value unset apart from zero
 * or false.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// A step that calculates results from the results of other steps
    /// </summary>
    public abstract class CalculationStep : Step
    {
    }

    /// <summary>
    /// Custom formula and classification steps inherit the sample groups and formula variables
    /// declared here.
    /// </summary>
    public class FormulaStep : CalculationStep
    {
        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
        public List<FormulaVariable> Variables { get; set; } = new List<FormulaVariable>();
    }

    public class CustomFormulaStep : FormulaStep
    {
        public string Formula { get; set; }
    }

    public class ClassificationStep : FormulaStep
    {
        public List<CutoffLimit> CutOffLimits { get; set; } = new List<CutoffLimit>();
        public int? ExcitationWavelength { get; set; }
        public int? EmissionWavelength { get; set; }
    }

    /// <summary>
    /// Curve fit settings shared by standard curve and dose response steps; the fixed limit values
    /// sit beside flags for whether each limit is fixed and whether it is set automatically.
    /// </summary>
    public class CurveFitStep : CalculationStep
    {
        public CurveFitTypes? FitType { get; set; }
        public ScaleType? XAxisTransformation { get; set; }
        public ScaleType? YAxisTransformation { get; set; }
        public bool? HasFixedUpperLimit { get; set; }
        public bool? HasFixedLowerLimit { get; set; }
        public bool? IsFixedUpperLimitAuto { get; set; }
        public bool? IsFixedLowerLimitAuto { get; set; }
        public double? FixedUpperLimitValue { get; set; }
        public double? FixedLowerLimitValue { get; set; }
        public bool? ForceThroughOrigin { get; set; }
        public bool? Extrapolate { get; set; }
        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
        public int? ExcitationWavelength { get; set; }
        public int? EmissionWavelength { get; set; }
    }

    public class StandardCurveStep : CurveFitStep
    {
        public bool? UseSavedCurve { get; set; }
        public Curve SavedCurve { get; set; }
    }

    public class DoseResponseStep : CurveFitStep
    {
        public List<EDValue> EDValues { get; set; } = new List<EDValue>();
    }

    /// <summary>
    /// Reduction steps pick their operation from CalculationType; an unset value is Average, the
    /// enum's first member.
    /// </summary>
    public class ReductionStep : CalculationStep
    {
        public CalculationType CalculationType { get; set; }
    }

    public class SpectralReductionStep : ReductionStep
    {
        public int? StartWavelength { get; set; }
        public int? EndWavelength { get; set; }
        public double? Threshold { get; set; }
        public int? Window { get; set; }
        public Replicate Reference { get; set; }
    }

    public class KineticReductionStep : ReductionStep
    {
        public ReactionType? ReactionType { get; set; }
        public KineticRateUnit? RateUnit { get; set; }
        public KineticChangeType? KineticChangeType { get; set; }
        public int? ReadingsBegin { get; set; }
        public int? ReadingsEnd { get; set; }
        public int? KineticWindow { get; set; }
        public int? Reading { get; set; }
        public int? NumberOfReadings { get; set; }
        public bool? FromBeginning { get; set; }
        public bool? UseZeroBase { get; set; }
        public double? ChangeValue { get; set; }
    }

    /// <summary>
    /// A basic calculation has two sources, A and B, each with its own step and wavelength pair;
    /// Factor is a single number beside them.
    /// </summary>
    public class BasicCalculationStep : ReductionStep
    {
        public double? Factor { get; set; }
        public int? ExcitationWavelengthA { get; set; }
        public int? EmissionWavelengthA { get; set; }
        public int? ExcitationWavelengthB { get; set; }
        public int? EmissionWavelengthB { get; set; }
        public Step DataSourceA { get; set; }
        public Step DataSourceB { get; set; }
    }

    public class MergeDataStep : CalculationStep
    {
        /// <summary>
        /// Holds the source steps by reference, in list order.
        /// </summary>
        public List<Step> Steps { get; set; } = new List<Step>();
    }

    /// <summary>
    /// Has no settings of its own; its type alone selects the calculation.
    /// </summary>
    public class AverageSDCVStep : CalculationStep
    {
    }

    public class NormalizationStep : CalculationStep
    {
        /// <summary>
        /// IsRatio alone starts as false rather than null, so a new normalization step already has
        /// this setting.
        /// </summary>
        public bool? IsRatio { get; set; } = false;
        public Replicate B0 { get; set; }
        public bool? UseMaxValue { get; set; }
        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
    }

    public class PathlengthCorrectionStep : CalculationStep
    {
        public int? SelectedWavelength { get; set; }
        public bool? CalculateConcentrations { get; set; }
        public bool? UseDefaultFormula { get; set; }
        public bool? UseAbsInSubCalculations { get; set; }
        public double? FormulaFactor { get; set; }
        public double? PathLength { get; set; }
        public double? KFactor { get; set; }
        public string Unit { get; set; }
    }

    public class QualityControlStep : CalculationStep
    {
        public int? ExcitationWavelength { get; set; }
        public int? EmissionWavelength { get; set; }
        /// <summary>
        /// Each rule is a QCItem, which works out its own completeness and display text.
        /// </summary>
        public List<QCItem> QCItems { get; set; } = new List<QCItem>();
    }

    public class GraphStep : CalculationStep
    {
        /// <summary>
        /// A graph step lists its wells directly, not through sample groups like the formula and
        /// curve fit steps.
        /// </summary>
        public List<Well> Wells { get; set; } = new List<Well>();
        public int? ExcitationWavelength { get; set; }
        public int? EmissionWavelength { get; set; }
        public string GraphTitle { get; set; }
        public string XTitle { get; set; }
        public string YTitle { get; set; }
    }
}
