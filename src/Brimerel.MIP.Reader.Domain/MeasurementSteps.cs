/*
 * Measurement step settings for each reader technology, plus the filter types they list and the
 * kinetic loop and dispense steps. Each concrete measurement fixes its technology through the
 * TechnologyType override, which GetTechnologyType reads from the nearest measurement above a
 * step. IsMultipoint is read by the multipoint check, which looks at all ancestors.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// A step that measures the plate; multipoint measurements read several points per well
    /// </summary>
    public abstract class MeasurementStep : Step
    {
        /// <summary>
        /// Defaults to false, so a measurement is single-point unless it is set.
        /// </summary>
        public bool IsMultipoint { get; set; }

        /// <summary>
        /// Abstract, so every concrete measurement must name its technology.
        /// </summary>
        public abstract MeasurementSuperTechnologyType TechnologyType { get; }
    }

    public class PhotometricMeasurementStep : MeasurementStep
    {
        public bool UseTransmittance { get; set; }

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.Photometric;
    }

    /// <summary>
    /// The spectrum, filter and multi-wavelength photometric steps inherit Photometric and
    /// UseTransmittance from the base.
    /// </summary>
    public class PhotometricSpectrumMeasurementStep : PhotometricMeasurementStep
    {
        public int? StartWavelength { get; set; }
        public int? EndWavelength { get; set; }
        public int? StepSize { get; set; }
    }

    public class PhotometricFilterMeasurementStep : PhotometricMeasurementStep
    {
        public List<Filter> Filters { get; set; } = new List<Filter>();
    }

    public class PhotometricMultiWavelengthMeasurementStep : PhotometricMeasurementStep
    {
        public List<Filter> Wavelengths { get; set; } = new List<Filter>();
    }

    /// <summary>
    /// A photometric measurement at 900 and 975 nm that pathlength correction reads
    /// </summary>
    public class PLCMeasurementStep : PhotometricFilterMeasurementStep
    {
        public PLCMeasurementStep()
        {
            // The base initializer has already made an empty list; this constructor replaces it
            // with the two fixed filters, and a caller can still assign another list later.
            Filters = new List<Filter> { new Filter { Wavelength = 900 }, new Filter { Wavelength = 975 } };
        }
    }

    public class LuminometricMeasurementStep : MeasurementStep
    {
        public bool Normal { get; set; }
        public List<Filter> Filters { get; set; } = new List<Filter>();
        public List<Filter> Wavelengths { get; set; } = new List<Filter>();

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.Luminometric;
    }

    public class LuminometricSpectrumMeasurementStep : LuminometricMeasurementStep
    {
        /// <summary>
        /// These spectrum bounds are plain ints that default to 0, unlike the nullable bounds of
        /// the photometric and fluorometric spectrum steps.
        /// </summary>
        public int StartWavelength { get; set; }
        public int EndWavelength { get; set; }
        public int StepSize { get; set; }
    }

    public class FluorometricSpectrumMeasurementStep : MeasurementStep
    {
        public int? StartWavelength { get; set; }
        public int? EndWavelength { get; set; }
        public int? StepSize { get; set; }
        public int? FixedWavelength { get; set; }
        /// <summary>
        /// Says which side, absorption, emission or excitation, FixedWavelength refers to.
        /// </summary>
        public WavelengthType? FixedWavelengthType { get; set; }

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.Fluorometric;
    }

    public class FluorometricMultiWLMeasurementStep : MeasurementStep
    {
        public List<FilterPair> Wavelengths { get; set; } = new List<FilterPair>();

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.Fluorometric;
    }

    public class FluorometricFilterMeasurementStep : MeasurementStep
    {
        public List<FilterPair> Filters { get; set; } = new List<FilterPair>();

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.Fluorometric;
    }

    public class TRFSpectrumMeasurementStep : FluorometricSpectrumMeasurementStep
    {
        /// <summary>
        /// TRF spectrum and multi-wavelength steps reuse the fluorometric settings but override the
        /// technology, so GetTechnologyType reports TimeResolvedFluorometric for them.
        /// </summary>
        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.TimeResolvedFluorometric;
    }

    public class TRFMultiWLMeasurementStep : FluorometricMultiWLMeasurementStep
    {
        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.TimeResolvedFluorometric;
    }

    /// <summary>
    /// The TRF filter step derives straight from MeasurementStep and lists filter sets rather than
    /// excitation and emission pairs.
    /// </summary>
    public class TRFFilterMeasurementStep : MeasurementStep
    {
        public List<TRFFilterSet> Filters { get; set; } = new List<TRFFilterSet>();

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.TimeResolvedFluorometric;
    }

    public class AlphaFilterMeasurementStep : MeasurementStep
    {
        public List<Filter> Filters { get; set; } = new List<Filter>();

        public override MeasurementSuperTechnologyType TechnologyType => MeasurementSuperTechnologyType.AlphaScreen;
    }

    public class Filter
    {
        public int Wavelength { get; set; }
    }

    /// <summary>
    /// TRFFilter adds nothing to Filter; it only types the emission filter of a TRF filter set.
    /// </summary>
    public class TRFFilter : Filter
    {
    }

    public class FilterPair
    {
        public int ExcitationWavelength { get; set; }
        public int EmissionWavelength { get; set; }
    }

    public class TRFFilterSet
    {
        public TRFFilter EmissionFilter { get; set; }
    }

    /// <summary>
    /// Marks a loop whose nested measurements are repeated as kinetic iterations
    /// </summary>
    public interface IKineticLoopStep
    {
    }

    /// <summary>
    /// A plain Step, neither a measurement nor a calculation, so IsResultStep is false for it.
    /// </summary>
    public class KineticLoopStep : Step, IKineticLoopStep
    {
    }

    public class DispenseStep : Step
    {
        /// <summary>
        /// The iteration of the enclosing kinetic loop in which it dispenses
        /// </summary>
        public int Iteration { get; set; }
    }
}
