/*
 * Picks a well's correction factor from one of two tables, one built from measurements taken
 * before dispensing and one from measurements taken after. InsertPLCMeasurements rebuilds both
 * tables and sets an iteration threshold. GetCorrectionFactor then reads the before table for
 * iterations below that threshold and the after table otherwise. It returns NaN when the chosen
 * table is missing or holds no factor for the well.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class CorrectionFactorManager
    {
        private CorrectionFactorTables _before;
        private CorrectionFactorTables _after;
        private int _dispenseIterationInstrument;


        public double GetCorrectionFactor(Guid plateId, int x, int y, int iteration = 0)
        {
            CorrectionFactorTables tables = _after;
            // With no before rows the threshold stays 0, so any non-negative iteration reads the
            // after table; dispenseStepIteration 3 gives threshold 2, so iterations 0 and 1 use
            // before data.
            if (iteration < _dispenseIterationInstrument)
            {
                tables = _before;
            }

            return GetCorrectionFactor(tables, plateId, x, y);
        }

        public void InsertPLCMeasurements(IEnumerable<ResultRow> afterRows, double fK, IEnumerable<ResultRow> beforeRows = null, int dispenseStepIteration = 0)
        {
            _before = new CorrectionFactorTables();
            _after = new CorrectionFactorTables();
            _dispenseIterationInstrument = 0;
            _after.InsertPLCMeasurementResults(afterRows, fK);
            if (beforeRows != null)
            {
                _before.InsertPLCMeasurementResults(beforeRows, fK);
                _dispenseIterationInstrument = dispenseStepIteration - 1;
            }
        }

        /// <summary>
        /// A null table, as before InsertPLCMeasurements has run, yields NaN instead of throwing.
        /// </summary>
        private static double GetCorrectionFactor(CorrectionFactorTables plates, Guid plateId, int x, int y)
        {
            double cf = double.NaN;
            if (plates != null)
            {
                cf = plates.GetCorrectionFactor(plateId, x, y);
            }

            return cf;
        }
    }
}
