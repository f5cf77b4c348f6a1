/*
 * Builds the raw result rows for a measurement step and describes the wavelengths that step uses.
 * Initialize copies the kinetic, multipoint and technology settings from the step onto Item and
 * derives its WavelengthInfo from the concrete step type. RetrieveStepParameters reads the
 * transmittance setting. Calculate then replaces Item.ResultData with one row per entry in
 * Results. Each row carries the sample metadata, the time relative to the reference start, and the
 * plate found for its well. Results must be assigned before Calculate, and RetrieveStepParameters
 * must run first for photometric rows to get their transmittance column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class RawMeasurement : CalculationBase
    {
        /// <summary>
        /// Subtracted from each result's relative measurement time, so a result at 1500 with a
        /// start of 500 gets MeasurementTime 500.
        /// </summary>
        private int _refTimeStart;
        private int _refTimeEnd;

        /// <summary>
        /// Item1 becomes the reference start and Item2 the reference end; a null tuple throws here.
        /// </summary>
        public RawMeasurement(Tuple<int, int> refTimes)
        {
            _refTimeStart = refTimes.Item1;
            _refTimeEnd = refTimes.Item2;
        }

        #region CalculationBase implementation

        /// <summary>
        /// Source data for CreateResultRows, which makes one row per entry in list order; it must
        /// be non-null when Calculate runs.
        /// </summary>
        public List<Result> Results { get; set; }

        /// <summary>
        /// Decides whether photometric rows get a Transmittance value as well as Absorbance.
        /// </summary>
        public bool UseTransmittance { get; set; }

        /// <summary>
        /// <see cref="CalculationBase.Initialize"/>.
        /// </summary>
        public override void Initialize() 
        {
            // Kinetic when this step or one of its ancestors has a kinetic-loop step type;
            // polarization is always off for raw data.
            Item.IsKinetic = Step.HasStepTypeAsAncestorOrSelf(typeof(IKineticLoopStep));
            Item.IsMultipoint = Step.HasMultipointMeasurementAsAncestorOrSelf();
            Item.IsPolarization = false;
            Item.TechnologyType = Step.GetTechnologyType();
            // Can be null when the step matches none of the types handled in CreateWavelengthInfo.
            Item.WavelengthInfo = CreateWavelengthInfo();
        }

        /// <summary>
        /// <see cref="CalculationBase.Calculate()"/>.
        /// </summary>
        public override bool Calculate()
        {
            // Works on the item's own data; the overload below does the actual row building.
            return Calculate(Item.ResultData, Item);
        }

        /// <summary>
        /// <see cref="CalculationBase.Calculate(List{ResultRow}, ResultItem)"/>.
        /// </summary>
        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Rows are rebuilt from Results rather than from the rows argument and are always
            // written to Item; errors are cleared and the method always reports success.
            Item.ResultData = CreateResultRows();
            Errors.Clear();
            return true;
        }

        /// <summary>
        /// <see cref="CalculationBase.RetrieveStepParameters"/>.
        /// </summary>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            // Reset first, so a non-photometric step leaves it false even if an earlier call set
            // it.
            UseTransmittance = false;
            if (Step is PhotometricMeasurementStep photometricMeasurementStep)
            {
                UseTransmittance = photometricMeasurementStep.UseTransmittance;
            }
            Item.SetResultDataType(ResultDataType.Absorbance, false);
        }

        #endregion

        #region private methods

        /// <summary>
        /// A missing filter yields wavelength 0 instead of throwing.
        /// </summary>
        private static int GetFilterWavelength(TRFFilter filter)
        {
            return filter == null ? 0 : filter.Wavelength;
        }

        /// <summary>
        /// Checks step types in a fixed order and returns at the first match, so a step matching
        /// several checks gets the earliest branch; unmatched types yield null.
        /// </summary>
        private WavelengthInfo CreateWavelengthInfo()
        {
            if (Step is PhotometricSpectrumMeasurementStep photoSpectrum)
            {
                return new WavelengthInfo(new SpectrumInfo(photoSpectrum.StartWavelength.Value, photoSpectrum.EndWavelength.Value, photoSpectrum.StepSize.Value), WavelengthType.Absorption);
            }
            if (Step is PhotometricFilterMeasurementStep photoFilter)
            {
                // No filters gives a single wavelength of 0, one filter gives a single wavelength,
                // several give a list in filter order.
                if (photoFilter.Filters == null || photoFilter.Filters.Count == 0)
                    return new WavelengthInfo(0, WavelengthType.Absorption);
                if (photoFilter.Filters.Count == 1)
                    return new WavelengthInfo(photoFilter.Filters.Single().Wavelength, WavelengthType.Absorption);
                else
                    return new WavelengthInfo(photoFilter.Filters.Select(w => w.Wavelength).ToList(), WavelengthType.Absorption);
            }
            if (Step is PhotometricMultiWavelengthMeasurementStep photoMultiWL)
                return new WavelengthInfo(photoMultiWL.Wavelengths.Select(w => w.Wavelength).ToList(), WavelengthType.Absorption);
            if (Step is LuminometricSpectrumMeasurementStep lumiSpectrum)
            {
                return new WavelengthInfo(new SpectrumInfo(lumiSpectrum.StartWavelength, lumiSpectrum.EndWavelength, lumiSpectrum.StepSize), WavelengthType.Emission);
            }
            if (Step is LuminometricMeasurementStep lumi)
            {
                // Plain luminescence has no wavelength, so an empty info is returned.
                if (lumi.Normal)
                {
                    return new WavelengthInfo();
                }

                if ((lumi.Filters == null || lumi.Filters.Count == 0) && (lumi.Wavelengths == null || lumi.Wavelengths.Count == 0)) return new WavelengthInfo(0, WavelengthType.Emission);

                // Filters win over Wavelengths: with 2 filters and 3 wavelengths the result is the
                // 2 filter wavelengths.
                if (lumi.Filters?.Count == 1) return new WavelengthInfo(lumi.Filters.Single().Wavelength, WavelengthType.Emission);
                if (lumi.Filters?.Count > 1) return new WavelengthInfo(lumi.Filters.Select(w => w.Wavelength).ToList(), WavelengthType.Emission);
                
                // Here Filters is null or empty, so the earlier empty check ensures Wavelengths
                // has at least one entry.
                if (lumi.Wavelengths.Count == 1) return new WavelengthInfo(lumi.Wavelengths.Single().Wavelength, WavelengthType.Emission);
                if (lumi.Wavelengths.Count > 1) return new WavelengthInfo(lumi.Wavelengths.Select(w => w.Wavelength).ToList(), WavelengthType.Emission);
                return null;
            }
            if (Step is FluorometricSpectrumMeasurementStep fluoSpectrum)
            {
                // A scanned range combined with the fixed wavelength and whether that fixed one is
                // excitation or emission.
                return new WavelengthInfo(new SpectrumInfo(fluoSpectrum.StartWavelength.Value, fluoSpectrum.EndWavelength.Value, fluoSpectrum.StepSize.Value),
                    fluoSpectrum.FixedWavelength.Value, fluoSpectrum.FixedWavelengthType.Value);
            }
            if (Step is FluorometricMultiWLMeasurementStep fluoMultiWL)
            {
                // One entry gives a single excitation/emission pair, more give a list of pairs in
                // step order.
                if (fluoMultiWL.Wavelengths.Count == 1)
                    return new WavelengthInfo(new WavelengthPair(fluoMultiWL.Wavelengths.Single().ExcitationWavelength, fluoMultiWL.Wavelengths.Single().EmissionWavelength));

                var wavelengths = new List<WavelengthPair>();
                foreach (var item in fluoMultiWL.Wavelengths)
                    wavelengths.Add(new WavelengthPair(item.ExcitationWavelength, item.EmissionWavelength));

                return new WavelengthInfo(wavelengths);
            }
            if (Step is TRFSpectrumMeasurementStep trfSpectrum)
            {
                return new WavelengthInfo(new SpectrumInfo(trfSpectrum.StartWavelength.Value, trfSpectrum.EndWavelength.Value, trfSpectrum.StepSize.Value),
                    trfSpectrum.FixedWavelength.Value,
                    trfSpectrum.FixedWavelengthType.Value);
            }
            if (Step is TRFMultiWLMeasurementStep trfMultiWL)
            {
                if (trfMultiWL.Wavelengths.Count == 1)
                {
                    var item = trfMultiWL.Wavelengths.Single();
                    return new WavelengthInfo(new WavelengthPair(item.ExcitationWavelength, item.EmissionWavelength));
                }

                return new WavelengthInfo(trfMultiWL.Wavelengths.Select(x => new WavelengthPair(x.ExcitationWavelength, x.EmissionWavelength)).ToList());
            }
            if (Step is TRFFilterMeasurementStep trfFilter)
            {
                // No filters gives the pair (0, 0).
                if (trfFilter.Filters == null || trfFilter.Filters.Count == 0)
                    return new WavelengthInfo(new WavelengthPair(0, 0));
                if (trfFilter.Filters.Count == 1)
                {
                    var item = trfFilter.Filters.Single();
                    int ex = 334;  // Quenching Stop Solution
                    // The excitation stays fixed, and the emission comes from the filter's
                    // emission filter, or is 0 when that is null.
                    int em = GetFilterWavelength(item.EmissionFilter);
                    return new WavelengthInfo(new WavelengthPair(ex, em));
                }
                else
                {
                    var wavelengths = new List<WavelengthPair>();
                    foreach (var item in trfFilter.Filters)
                    {
                        int ex = 334;  // Quenching Stop Solution
                        int em = GetFilterWavelength(item.EmissionFilter);
                        wavelengths.Add(new WavelengthPair(ex, em));
                    }
                    return new WavelengthInfo(wavelengths);
                }
            }
            // Every pair uses excitation 680, and each filter supplies the emission wavelength; no
            // filters gives (0, 0).
            if (Step is AlphaFilterMeasurementStep alphaFilter)
            {
                if (alphaFilter.Filters == null || alphaFilter.Filters.Count == 0)
                    return new WavelengthInfo(new WavelengthPair(0, 0));
                if (alphaFilter.Filters.Count == 1)
                {
                    return new WavelengthInfo(new WavelengthPair(680, alphaFilter.Filters.Single().Wavelength));
                }
                else
                {
                    var wavelengths = new List<WavelengthPair>();
                    foreach (var item in alphaFilter.Filters)
                    {
                        wavelengths.Add(new WavelengthPair(680, item.Wavelength));
                    }
                    return new WavelengthInfo(wavelengths);
                }
            }
            if (Step is FluorometricFilterMeasurementStep fluoFilter)
            {
                // Each filter supplies its own excitation and emission pair; no filters gives (0,
                // 0).
                if (fluoFilter.Filters == null || fluoFilter.Filters.Count == 0)
                    return new WavelengthInfo(new WavelengthPair(0, 0));
                if (fluoFilter.Filters.Count == 1)
                {
                    var item = fluoFilter.Filters.Single();
                    int ex = item.ExcitationWavelength;
                    int em = item.EmissionWavelength;
                    return new WavelengthInfo(new WavelengthPair(ex, em));
                }
                else
                {
                    var wavelengths = new List<WavelengthPair>();
                    foreach (var item in fluoFilter.Filters)
                    {
                        int ex = item.ExcitationWavelength;
                        int em = item.EmissionWavelength;
                        wavelengths.Add(new WavelengthPair(ex, em));
                    }
                    return new WavelengthInfo(wavelengths);
                }
            }
            // Dispensing measures nothing, so it gets an empty info rather than null.
            if (Step is DispenseStep)
            {
                return new WavelengthInfo();
            }

            return null;
        }

        /// <summary>
        /// Produces one row per entry in Results, in the same order; photometric steps get
        /// PhotometricResultRow so the absorbance and transmittance columns exist.
        /// </summary>
        private List<ResultRow> CreateResultRows()
        {
            var resultRows = new List<ResultRow>();
            // Built once and then looked up for each row by well id.
            var plateByWellId = PlateLayout.PlatesByWellId();
            foreach (var result in Results)
            {
                var resultRow = new ResultRow();
                if (Step is PhotometricMeasurementStep)
                {
                    resultRow = new PhotometricResultRow();
                }

                // Columns that has the same value for Raw Measurement and Derivation
                resultRow.ResultId = result.Id;
                resultRow.Well = result.Well;
                // Wells without a replicate get no sample data and an empty group list rather than
                // null.
                if (result.Well.Replicate == null)
                {
                    resultRow.Replicate = null;
                    resultRow.Sample = null;
                    resultRow.SampleGroups = new List<SampleGroup>();
                    resultRow.SpecificBlank = null;
                    resultRow.IsSpecificBlank = false;
                }
                else
                {
                    resultRow.Replicate = result.Well.Replicate;
                    resultRow.Sample = result.Well.Replicate.Sample;
                    resultRow.SampleGroups = result.Well.Replicate.Sample.Groups;
                    resultRow.SpecificBlank = result.Well.Replicate.Sample.SpecificBlank;
                    resultRow.IsSpecificBlank = result.Well.Replicate.Sample.IsSpecificBlank;
                    // The dilution factor applies only to Control and Unknown samples, and the
                    // concentration only to Standard samples; all other cases, and missing values,
                    // become NaN. A Standard with concentration 5 gets Concentration 5 and
                    // DilutionFactor NaN.
                    double dilutionFactor = double.NaN;
                    if (result.Well.Replicate.Sample.SampleType == SampleType.Control ||
                        result.Well.Replicate.Sample.SampleType == SampleType.Unknown)
                        dilutionFactor = result.Well.Replicate.Sample.Dilution ?? double.NaN;
                    resultRow.DilutionFactor = dilutionFactor;
                    double concentration = double.NaN;
                    if (result.Well.Replicate.Sample.SampleType == SampleType.Standard)
                        concentration = result.Well.Replicate.Sample.Concentration ?? double.NaN;
                    resultRow.Concentration = concentration;
                }
                // Columns that are unique for this calculation type
                resultRow.MeasurementTime = result.RelativeMeasurementTime - _refTimeStart;
                resultRow.ExcitationWavelength = result.ExcitationWavelength;
                resultRow.EmissionWavelength = result.EmissionWavelength;
                resultRow.Iteration = result.Iteration;
                resultRow.WellPointX = result.WellPointX;
                resultRow.WellPointY = result.WellPointY;
                resultRow.Disabled = result.Disabled;
                resultRow.Saturated = result.Saturation;
                // The raw measurement is stored both as ParentValue and as the row Value.
                resultRow.ParentValue = result.MeasurementValue;
                resultRow.Plate = plateByWellId[result.Well.Id];
                resultRow.Value = new ÜberValue
                {
                    Value = result.MeasurementValue
                };

                // Absorbance is always the raw value. Transmittance is the percentage 10^(2−A),
                // filled only when UseTransmittance is set and left null otherwise. A = 0 gives
                // 100, A = 1 gives 10 and A = 2 gives 1.
                if (resultRow is PhotometricResultRow photoResultRow)
                {
                    if (UseTransmittance)
                    {
                        photoResultRow.Absorbance = result.MeasurementValue;
                        photoResultRow.Transmittance = Math.Pow(10, 2 - result.MeasurementValue);
                    }
                    else
                    {
                        photoResultRow.Absorbance = result.MeasurementValue;
                        photoResultRow.Transmittance = null;
                    }
                }

                resultRows.Add(resultRow);
            }
            return resultRows;
        }
        #endregion
    }
}
