/*
 * Corrects absorbance readings for optical path length and can turn the corrected values into
 * concentrations. RetrieveStepParameters must run before Calculate, because it fills the fields
 * that Calculate reads. On plate layouts it also finds the enclosing photometric measurement, runs
 * the related PLC measurement calculations and loads their rows and the K factor into a
 * CorrectionFactorManager. Calculate filters rows by wavelength and, on plates, blank-subtracts
 * them. It then scales each row by a per-well correction factor, or by 10 / path length for
 * cuvette or micro-droplet layouts, and adds one PLCResultRow per row to the target item.
 */
namespace Brimerel.MIP.Reader.Calculations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    public class PLC : CalculationBase
    {
        #region Fields

        /// <summary>
        /// Read only for plate layouts and handed to the correction factor manager; NaN when the
        /// step gives no K factor.
        /// </summary>
        private double _fK = double.NaN;

        /// <summary>
        /// Read only for cuvette or micro-droplet layouts; NaN or 0 leaves every CorrectedAbs as
        /// NaN.
        /// </summary>
        private double _pathLength = double.NaN;

        /// <summary>
        /// Used as a multiplier with the default formula and as a divisor otherwise.
        /// </summary>
        private double _formulaFactor = double.NaN;

        private string _unit = string.Empty;

        /// <summary>
        /// For non-spectral items, Calculate keeps only rows whose excitation wavelength equals
        /// this value; a missing step value becomes 0.
        /// </summary>
        private int _wavelength;

        private bool _calculateConcentrations;

        private bool _useDefaultFormula;

        /// <summary>
        /// Chooses whether a row's Value carries the corrected absorbance or the calculated
        /// concentration.
        /// </summary>
        private bool _useAbsInSubCalculations;

        private bool _isCuvette;

        private bool _isMicroDrop;

        /// <summary>
        /// Filled by SetCorrectionFactors and queried per plate, well position and iteration in
        /// Calculate.
        /// </summary>
        private CorrectionFactorManager _correctionFactorManager = new CorrectionFactorManager();

        #endregion Fields

        #region Public Methods

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            
            var plc = (PathlengthCorrectionStep)Step;
            _wavelength = plc.SelectedWavelength ?? 0;
            _calculateConcentrations = plc.CalculateConcentrations ?? false;
            // The concentration settings are read only when concentrations are enabled; otherwise
            // these fields keep their current values.
            if (_calculateConcentrations)
            {
                _useDefaultFormula = plc.UseDefaultFormula ?? false;
                _formulaFactor = plc.FormulaFactor ?? double.NaN;
                _unit = plc.Unit;
                _useAbsInSubCalculations = plc.UseAbsInSubCalculations ?? false;
            }
            
            _isCuvette = this.PlateLayout.IsCuvetteLayout();
            _isMicroDrop = PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.MicroDroplet;
            // Calculate may later switch this to BlankSubtraction for plate layouts.
            Item.SetResultDataType(ResultDataType.StepCalculation);
            // Cuvette and micro-droplet layouts use one fixed path length; plates need per-well
            // factors derived from PLC measurements.
            if (_isCuvette || _isMicroDrop)
            {
                _pathLength = plc.PathLength ?? double.NaN;
            }
            else
            {
                _fK = plc.KFactor ?? double.NaN;
                // This runs the PLC measurement calculations immediately, so their results must be
                // computable at this point.
                SetCorrectionFactors(tree, _fK);
            }
        }

        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            Errors.Clear();
            targetItem.ResultData.Clear();
            // Spectral items keep every row; the others keep only rows at the selected wavelength.
            var resultRowsToUse = Item.IsSpectral
                                         ? sourceRows
                                         : sourceRows.Where(r => r.ExcitationWavelength == this._wavelength).ToList();
            var rowsToUse = resultRowsToUse;
            ResultItem blankItem = null;
          // For plates, the rows are blank-subtracted into a result-free clone of the parent item,
          // and the loop then reads those BlankSubtractionResultRows instead of the source rows.
          if (!(_isCuvette || _isMicroDrop))
            {
                var blankSubtraction = new BlankSubtraction();
                blankItem = ParentItem.CloneWithoutResults();
                blankItem.SetResultDataType(ResultDataType.StepCalculation);

                blankSubtraction.Calculate(resultRowsToUse, blankItem);
                rowsToUse = blankItem.ResultData;
                Item.SetResultDataType(ResultDataType.BlankSubtraction);
            }
           foreach (var resultRow in rowsToUse)
            {
                // Every derived field starts as NaN, so a missing input leaves the row NaN instead
                // of showing a stale number.
                var plcRow = ResultRow.Construct<ResultRow, PLCResultRow>(resultRow);
                plcRow.BlankValue = double.NaN;
                plcRow.BlankedAbs = double.NaN;
                plcRow.CorrectedAbs = double.NaN;
                plcRow.CorrectionFactor = double.NaN;
                plcRow.CalculatedConcentration = double.NaN;

                // For plates, this is already the blanked value, because resultRow comes from the
                // blank-subtraction output.
                plcRow.ParentValue = resultRow.Value.Value;
                plcRow.Value.Unit = string.Empty;
                plcRow.Value.ResultValueType = ResultValueTypes.Absorption;
                if (_isCuvette || _isMicroDrop)
                {
                    if (!double.IsNaN(_pathLength) && _pathLength != 0)
                    {
                        // The value is scaled to a path length of 10. For example, path length 5
                        // gives a factor of 2, so 0.3 becomes 0.6.
                        plcRow.CorrectedAbs = plcRow.ParentValue * (10d / _pathLength);
                    }
                }
                else
                {
                    // Rows that are not blank-subtraction rows keep NaN for every corrected field.
                    var blRow = resultRow as BlankSubtractionResultRow;
                    if (blRow != null)
                    {
                        plcRow.BlankValue = blRow.BlankValue;
                        plcRow.BlankedAbs = blRow.Value.Value;
                        plcRow.CorrectionFactor = _correctionFactorManager.GetCorrectionFactor(plcRow.Plate.Id, plcRow.Well.WellLocationX, plcRow.Well.WellLocationY, plcRow.Iteration);
                        // A NaN factor means no factor was found for this well and iteration, so
                        // CorrectedAbs stays NaN.
                        if (!double.IsNaN(plcRow.CorrectionFactor))
                        {
                            plcRow.CorrectedAbs = plcRow.CorrectionFactor * plcRow.BlankedAbs;
                        }
                    }
                }
                if (_calculateConcentrations)
                {
                    plcRow.Value.Unit = _unit;
                    // Rows with no sample, blank rows and no-sample rows never get a
                    // concentration.
                    if (plcRow.Sample == null || plcRow.Sample.SampleType == SampleType.Blank
                        || plcRow.Sample.SampleType == SampleType.NoSample)
                    {
                        plcRow.CalculatedConcentration = double.NaN;
                    }
                    else if (this._useDefaultFormula)
                    {
                        // The default formula multiplies: corrected absorbance 0.5 with factor 50
                        // gives 25.
                        if (!double.IsNaN(_formulaFactor) && !double.IsNaN(plcRow.CorrectedAbs))
                        {
                            plcRow.CalculatedConcentration = plcRow.CorrectedAbs * _formulaFactor;
                        }
                    }
                    else if (!double.IsNaN(_formulaFactor) && !double.IsNaN(plcRow.CorrectedAbs) && _formulaFactor != 0)
                    {
                        plcRow.CalculatedConcentration = plcRow.CorrectedAbs / _formulaFactor;
                    }
                    // The unit set above stays on the row even when Value holds the absorbance.
                    if (_useAbsInSubCalculations)
                    {
                        plcRow.Value.Value = plcRow.CorrectedAbs;
                    }
                    else
                    {
                        plcRow.Value.Value = plcRow.CalculatedConcentration;
                    }
                }
                else
                {
                    // Without concentrations, Value is the corrected absorbance with an empty
                    // unit.
                    plcRow.Value.Value = plcRow.CorrectedAbs;
                }
                targetItem.ResultData.Add(plcRow);
            }
            // Returns true whatever the row outcomes were; failed rows only show up as NaN values.
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns null when the step is null or no calculation in the tree belongs to it;
        /// otherwise it returns that calculation's freshly computed rows.
        /// </summary>
        private static IEnumerable<ResultRow> GetPLCMeasurementRows(ResultTree tree, PLCMeasurementStep plcMeasurement)
        {
             IEnumerable<ResultRow> result = null;
            if (plcMeasurement != null)
            {
                var calc = GetCalculation(tree, plcMeasurement.Id);
                if (calc != null)
                {
                    calc.Calculate();
                    result = calc.Item.ResultData;
                }
            }
            return result;
        }

        /// <summary>
        /// The lambda yields a calculation only for the node whose step has the given id and null
        /// for every other node.
        /// </summary>
        private static ICalculation GetCalculation(ResultTree tree, Guid id)
        {
            Func<ResultTreeNode, ICalculation> func = node =>
                {
                    if (node.Step == null || node.Step.Id != id)
                    {
                        return null;
                    }
                    return node.Calculation;
                };
            return tree.TraverseTree(func);
        }

        private void SetCorrectionFactors(ResultTree tree, double fK)
        {
            // get the parent photometric measurement node
            PhotometricMeasurementStep photometricMeasurementStep = null;
            var parentStep = this.Step;
            // The search starts at the parent, so this step itself is never taken as the
            // photometric measurement.
            while (parentStep != null)
            {
                parentStep = parentStep.Parent;

                photometricMeasurementStep = parentStep as PhotometricMeasurementStep;
                if (photometricMeasurementStep != null)
                {
                    break;
                }
            }

            // If no ancestor is a photometric measurement, nothing is inserted into the correction
            // factor manager.
            if (photometricMeasurementStep != null)
            {
                // get PLCMeasurement steps
                // if the parent photometric measurement is in a single dispense loop, 
                // there will be two plc measurement steps and two rows returned
                // step1--Dispensed 
                //                  \--
                //                     -->PhotoMeasurement
                //                  \--
                // step2--Dispensed1
                if (this.Protocol.IsInSingleDispenseLoop(photometricMeasurementStep.Id))
                {
                    // Item1 is the step before the dispense and Item2 the one after it, going by
                    // how they are passed below.
                    var plcs = this.Protocol.FindAssociatedPlcMeasurementSteps(photometricMeasurementStep.Id);

                     var beforeDispenseRows = GetPLCMeasurementRows(tree, plcs.Item1);
                    var afterDispenseRows = GetPLCMeasurementRows(tree, plcs.Item2);                   
                    var currentIteration = this.Protocol.GetDispenseIterationInSingleDispenseLoop(photometricMeasurementStep.Id);
                    // The after-dispense rows go first, and the before-dispense rows are paired
                    // with the current loop iteration.
                    _correctionFactorManager.InsertPLCMeasurements(afterDispenseRows, fK, beforeDispenseRows, currentIteration);
                }
                else
                {
                    var plc = this.Protocol.FindAssociatedPlcMeasurementStep(photometricMeasurementStep.Id);
                      var resultRows = GetPLCMeasurementRows(tree, plc);
                    // Outside a dispense loop there are no before-dispense rows, and the iteration
                    // is 0.
                    _correctionFactorManager.InsertPLCMeasurements(resultRows, fK, null, 0);
                }
            }
        }

        #endregion Private Methods
    }
}
