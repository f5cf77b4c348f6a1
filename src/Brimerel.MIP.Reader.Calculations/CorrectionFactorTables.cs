/*
 * Builds one grid of absorbance pairs per plate from PLC result rows and turns each pair into a
 * correction factor. InsertPLCMeasurementResults discards earlier data and keeps enabled rows at
 * 900 and 975 nm. It sizes each plate's grid from its template well counts and stores the 900 nm
 * value as the lower and the 975 nm value as the higher absorbance of that well's MeasurementPair.
 * GetCorrectionFactor looks up plate and well and lets the pair compute fK divided by the
 * absorbance difference, giving NaN for unknown plates or empty wells.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class CorrectionFactorTables
    {
        private Dictionary<Guid, MeasurementPair[,]> _measurementResults = new Dictionary<Guid, MeasurementPair[,]>();

        public double GetCorrectionFactor(Guid plateId, int x, int y)
        {
            double cf = double.NaN;
            MeasurementPair[,] results;
            if (_measurementResults.TryGetValue(plateId, out results))
            {
                // x and y index the grid directly, so they must lie within the template's well
                // counts or the array access throws.
                var measurementPair = results[x, y];
                if (measurementPair != null)
                {
                    cf = measurementPair.GetCorrectionFactor();
                }
            }

            return cf;
        }

        public void InsertPLCMeasurementResults(IEnumerable<ResultRow> sourceRows, double fK)
        {
            // Clearing first makes each call replace rather than merge earlier data; null rows
            // leave the tables empty.
            _measurementResults.Clear();
            if (sourceRows == null) { return; }

            // each record of the PLC should have two measurements (at 900 and 975 nm)
            // lets categorize it
            foreach (var r in sourceRows)
            {
                // ignore disabled
                if (r.Disabled) { continue; }
                // only work with the two nm we need
                if (r.ExcitationWavelength != 900 && r.ExcitationWavelength != 975) { continue; }

                MeasurementPair[,] plate;
                if (!_measurementResults.ContainsKey(r.Plate.Id))
                {
                    var x = r.Plate.PlateTemplate.WellCountX;
                    var y = r.Plate.PlateTemplate.WellCountY;
                    _measurementResults[r.Plate.Id] = new MeasurementPair[x, y];
                }
                plate = _measurementResults[r.Plate.Id];

                var wellX = r.Well.WellLocationX;
                var wellY = r.Well.WellLocationY;

                // Both wavelength rows of a well share one pair, created by whichever row comes
                // first; a later row at the same wavelength overwrites the earlier value.
                MeasurementPair pair = plate[wellX, wellY];
                if (pair == null)
                {
                    pair = new MeasurementPair(fK);
                    plate[wellX, wellY] = pair;
                }

                if (r.ExcitationWavelength == 900)
                {
                    pair.SetLowerWLAbs(r.Value.Value);
                }
                if (r.ExcitationWavelength == 975)
                {
                    pair.SetHigherWLAbs(r.Value.Value);
                }
            }
        }
    }

    /// <summary>
    /// Holds the two absorbances of one well plus the constant fK; each starts as NaN until set.
    /// </summary>
    public class MeasurementPair
    {
        private double _fK = double.NaN;

        private double _absLowerWL = double.NaN;
        private double _absHigherWL = double.NaN;

        private double _correctionFactor = double.NaN;

        public MeasurementPair(double fK)
        {
            _fK = fK;
        }

        public double GetCorrectionFactor()
        {
            // The factor is computed once and then cached; it stays NaN while any input is missing
            // or the absorbances are equal, which avoids dividing by zero. Example: fK 0.18,
            // higher 0.60, lower 0.15 gives 0.18 / 0.45 = 0.4.
            if (double.IsNaN(_correctionFactor) &&
                !double.IsNaN(_fK) &&
                !double.IsNaN(_absHigherWL) &&
                !double.IsNaN(_absLowerWL) &&
                _absHigherWL != _absLowerWL)
            {
                _correctionFactor = _fK / (_absHigherWL - _absLowerWL);
            }
            return _correctionFactor;
        }

        public void SetLowerWLAbs(double abs)
        {
            _absLowerWL = abs;
        }

        public void SetHigherWLAbs(double abs)
        {
            _absHigherWL = abs;
        }
    }
}
