/*
 * Merges spectral result items through DataMergerBase's row pairing. Both items must be spectral,
 * neither may be kinetic, and both must agree on whether they are emission and excitation spectra.
 * Each row pair must share both wavelengths, and row-wise pairs must also share a sample. The
 * merged item takes the left item's WavelengthInfo and the end-point data type.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.Calculations.Extensions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public class SpectralDataMerger : DataMergerBase
    {
        public SpectralDataMerger(Func<double, double, double> evaluator, ResultField leftField, ResultField rightField) : base(evaluator, leftField, rightField)
        {
        }

        public override bool CanHandle(ResultItem item)
        {
            // Only the left item is tested; AreMatchingItems checks the right item's type.
            return item.IsSpectral;
        }

        protected override ResultItem DoMerge(ResultItem leftItem, ResultItem rightItem, out string error)
        {
            error = null;
            var merged = new ResultItem
            {
                ResultDataType = ResultDataType.Endpoint,
                WavelengthInfo = leftItem.WavelengthInfo,
                ResultData = new List<ResultRow>(Math.Max(leftItem.ResultData.Count, rightItem.ResultData.Count)),
            };

            // On failure the partly filled result is dropped, and an empty item is returned with
            // the error.
            if (!MergeRows(leftItem.ResultData, rightItem.ResultData, merged.ResultData, out error))
            {
                return new ResultItem { WavelengthInfo = new WavelengthInfo() };
            }

            return merged;
        }

        protected override bool AreMatchingItems(ResultItem item1, ResultItem item2, out string error)
        {
            error = null;

            // Checks run in order and only the first failing one sets the error, so a non-spectral
            // item reports a type mismatch even if it is also kinetic.
            if (!item1.IsSpectral || !item2.IsSpectral)
            {
                error = Resources.Calculations.CustomFormulaDataTypeMismatch;
            }
            else if (item1.IsKinetic || item2.IsKinetic)
            {
                error = Resources.Calculations.CustomFormulaKineticSpectralNotSupported;
            }
            else if (item1.WavelengthInfo.IsEmissionSpectrum != item2.WavelengthInfo.IsEmissionSpectrum)
            {
                error = Resources.Calculations.CustomFormulaSpectralDataMismatch;
            }
            else if(item1.WavelengthInfo.IsExcitationSpectrum != item2.WavelengthInfo.IsExcitationSpectrum)
            {
                error = Resources.Calculations.CustomFormulaSpectralDataMismatch;
            }

            return string.IsNullOrEmpty(error);
        }

        protected override bool AreMatchingRows(ResultRow row1, ResultRow row2, EvaluationType type, out string error)
        {
            error = null;

            // The wavelength pair is compared before the sample, so a row-wise pair that differs
            // in both reports the wavelength error.
            if(row1.EmissionWavelength != row2.EmissionWavelength
                || row1.ExcitationWavelength != row2.ExcitationWavelength)
            {
                error = Resources.Calculations.CustomFormulaWavelengthPairMismatch;
            }
            else if (type == EvaluationType.RowWise && row1.Sample != row2.Sample)
            {
                error = Resources.Calculations.CustomFormulaSampleMismatch;
            }

            return string.IsNullOrEmpty(error);
        }
    }
}
