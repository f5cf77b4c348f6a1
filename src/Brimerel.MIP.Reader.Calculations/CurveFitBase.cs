/*
 * Fits one standard curve per sample group from averaged standard signals, then hands unknown,
 * sample-blank and, in most cases, standard rows to a subclass, which reads concentrations off the
 * curve. RetrieveStepParameters copies the step settings into properties first: fit type, axis
 * scales, fixed limits, extrapolation and the wavelength pair. Calculate then validates the parent
 * item, narrows the rows to that wavelength pair, runs CreateCurveFits and finally calls the
 * abstract FillTargetRows. CreateCurveFits clears and refills the CurveFits, GraphData and
 * StandardRows dictionaries, all keyed by sample group id. Along the way it sends fit problems
 * into the shared Errors list, from which CurveFitErrors is rebuilt on every read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cs = Brimerel.MIP.Platform.Common;
using ps = Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using rd = Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.Calculations
{
    using Brimerel.MIP.Reader.Calculations.Resources;

    /// <summary>
    /// Subclasses supply only FillTargetRows. The dictionaries it reads, CurveFits and
    /// StandardRows, are already filled for the current rows by the time Calculate calls it.
    /// </summary>
    public abstract class CurveFitBase : CalculationBase, ICurveFitCalculation
    {
        #region members

        /// <summary>
        /// CreateGraphData splits the span between neighbouring x values into 150 / (count - 1)
        /// steps, using integer division. With 4 distinct x values that gives 50 steps per interval
        /// and 151 plotted points.
        /// </summary>
        private static readonly int NUMBER_OF_DATAPOINTS = 150;       // number of points to create for drawing curves
        /// <summary>
        /// Any fit whose RSquared falls below this value gets a yellow LowR2 warning in
        /// ProcessCurveFitErrors. A NaN RSquared fails the comparison and so adds no warning.
        /// </summary>
        private static readonly double LOW_R2_LIMIT = 0.75;

        /// <summary>
        /// These flags are reset only once CreateGraphData reaches its point loop. An early null
        /// return leaves the values from the previous curve in place.
        /// </summary>
        private bool _logYWarning;      // a warning is set if a Y value is <= 0 in a graph containing lograithmic values
        private bool _logXWarning;      // a warning is set if a X value is <= 0 in a graph containing lograithmic values
        /// <summary>
        /// This dictionary is the same instance on every read of CurveFitErrors, and each read
        /// clears and refills it from Errors.
        /// </summary>
        private Dictionary<Guid, List<ps.ValidationError>> _curveFitErrors;     //CurveFits errors split by group.

        #endregion

        /// <summary>
        /// Fill all rows which needs to be interpolated from the curvefit
        /// </summary>
        /// <param name="targets"></param>
        protected abstract void FillTargetRows(IEnumerable<ResultRow> targets);

        /// <summary>
        ///  Constructor
        /// </summary>
        public CurveFitBase()
        {
            _curveFitErrors = new Dictionary<Guid, List<ps.ValidationError>>();
            CurveFits = new Dictionary<Guid, ICurveFit>();
            GraphData = new Dictionary<Guid, IGraphData>();
            StandardRows = new Dictionary<Guid, List<CurveFitResultRow>>();
        }

        /// <summary>
        /// Gets the curve fit errors, split up by group.
        /// </summary>
        public Dictionary<Guid, List<ps.ValidationError>> CurveFitErrors
        {
            get
            {
                // The dictionary is cleared so that repeated reads do not pile up duplicate
                // entries. A caller holding an earlier result will see it replaced by this read.
                _curveFitErrors.Clear();
                // Errors are keyed by their SampleGroup value. Errors added without a SampleGroup,
                // such as CustomLogisticLimitsImpossible, all land under the default key.
                foreach (var errorGroup in Errors.GroupBy(v => v.SampleGroup))
                {
                    if (_curveFitErrors.Keys.Contains(errorGroup.Key))
                        // Add curve or interpolate related Errors.
                        _curveFitErrors[errorGroup.Key].AddRange(errorGroup.ToList());
                    else
                        _curveFitErrors.Add(errorGroup.Key, errorGroup.ToList());
                }
                return _curveFitErrors;
            }
        }
        /// <summary>
        /// Gets or sets the curve fits.
        /// </summary>
        /// <value>
        /// The curve fits.
        /// </value>
        #region ICurveFitCalculation Members

        public Dictionary<Guid, ICurveFit> CurveFits { get; set; }

        /// <summary>
        /// For each group, this holds the per-sample average rows first and then one row per
        /// standard replicate, both added by FillStandardRows.
        /// </summary>
        public Dictionary<Guid, List<CurveFitResultRow>> StandardRows { get; set; }

        /// <summary>
        /// Gets the graph data.
        /// </summary>
        /// <value>
        /// The graph data.
        /// </value>
        public Dictionary<Guid, IGraphData> GraphData { get; set; }

        /// <summary>
        /// Gets or sets the type of the fit.
        /// </summary>
        /// <value>
        /// The type of the fit.
        /// </value>
        public rd.CurveFitTypes FitType { get; set; }

        /// <summary>
        /// Gets or sets the X axis transformation.
        /// </summary>
        /// <value>
        /// The X axis transformation.
        /// </value>
        public rd.ScaleType XAxisTransformation { get; set; }

        /// <summary>
        /// Gets or sets the Y axis transformation.
        /// </summary>
        /// <value>
        /// The Y axis transformation.
        /// </value>
        public rd.ScaleType YAxisTransformation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is forced through origin.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is forced through origin; otherwise, <c>false</c>.
        /// </value>
        public bool ForceThroughOrigin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ICurveFitCalculation"/> is extrapolate.
        /// </summary>
        /// <value>
        ///   <c>true</c> if extrapolate; otherwise, <c>false</c>.
        /// </value>
        public bool Extrapolate { get; set; }

        /// <summary>
        /// Gets or sets the target groups, where curve fitting is done.
        /// </summary>
        /// <value>
        /// The calc fit groups.
        /// </value>
        public List<ps.SampleGroup> FitGroups { get; set; }

        /// <summary>
        /// Gets or sets the excitation wavelength.
        /// </summary>
        /// <value>
        /// The excitation wavelength.
        /// </value>
        public int ExcitationWavelength { get; set; }
        /// <summary>
        /// Gets or sets the emission wavelength.
        /// </summary>
        /// <value>
        /// The emission wavelength.
        /// </value>
        public int EmissionWavelength { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has fixed upper limit.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has fixed upper limit; otherwise, <c>false</c>.
        /// </value>
        public bool HasFixedUpperLimit { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has fixed lower limit.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has fixed lower limit; otherwise, <c>false</c>.
        /// </value>
        public bool HasFixedLowerLimit { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is fixed upper limit automatic.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is fixed upper limit automatic; otherwise, <c>false</c>.
        /// </value>
        public bool IsFixedUpperLimitAuto { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is fixed lower limit automatic.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is fixed lower limit automatic; otherwise, <c>false</c>.
        /// </value>
        public bool IsFixedLowerLimitAuto { get; set; }
        /// <summary>
        /// Gets or sets the fixed upper limit value.
        /// </summary>
        /// <value>
        /// The fixed upper limit value.
        /// </value>
        public double FixedUpperLimitValue { get; set; }
        /// <summary>
        /// Gets or sets the fixed lower limit value.
        /// </summary>
        /// <value>
        /// The fixed lower limit value.
        /// </value>
        public double FixedLowerLimitValue { get; set; }
        #endregion


        /// <summary>
        /// parse the parameters from a given result metadata tree
        /// </summary>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            // The base class parses the common parameters first. After that, the curve-fit
            // settings are read only if Step is a CurveFitStep.
            base.RetrieveStepParameters(tree);

            rd.CurveFitStep step = Step as rd.CurveFitStep;
            // For any other step type, every curve-fit property keeps its current value and no
            // output data type is set on Item.
            if (step == null)
            {
                return;
            }
            #region input parameters

            if (step.FitType != null)
            {
                // A missing FitType on the step leaves the previous FitType in place. In that case
                // the X scale below is taken from the step even if that previous type is logistic.
                FitType = step.FitType.Value;
            }

            // Logistic fits always use a linear X axis, whatever XAxisTransformation the step
            // carries.
            if (step.FitType.HasValue && IsLogistic(FitType))
            {
                XAxisTransformation = rd.ScaleType.Linear;
            }
            else if (step.XAxisTransformation != null)
            {
                XAxisTransformation = step.XAxisTransformation.Value;
            }

            if (step.YAxisTransformation != null)
            {
                YAxisTransformation = step.YAxisTransformation.Value;
            }

            // A Reciprocal scale from the step is turned into Linear on both axes. This happens
            // after the logistic override, so it also catches a reciprocal X set on a non-logistic
            // step.
            if (YAxisTransformation == rd.ScaleType.Reciprocal)
            {
                YAxisTransformation = rd.ScaleType.Linear;
            }
            if (XAxisTransformation == rd.ScaleType.Reciprocal)
            {
                XAxisTransformation = rd.ScaleType.Linear;
            }
            // Each optional value is copied only when the step has it, so unset values keep
            // whatever the property held before.
            if (step.HasFixedUpperLimit.HasValue)
            {
                HasFixedUpperLimit = step.HasFixedUpperLimit.Value;
            }
            if (step.HasFixedLowerLimit.HasValue)
            {
                HasFixedLowerLimit = step.HasFixedLowerLimit.Value;
            }
            if (step.IsFixedUpperLimitAuto.HasValue)
            {
                IsFixedUpperLimitAuto = step.IsFixedUpperLimitAuto.Value;
            }
            if (step.IsFixedLowerLimitAuto.HasValue)
            {
                IsFixedLowerLimitAuto = step.IsFixedLowerLimitAuto.Value;
            }
            if (step.FixedUpperLimitValue.HasValue)
            {
                FixedUpperLimitValue = step.FixedUpperLimitValue.Value;
            }
            if (step.FixedLowerLimitValue.HasValue)
            {
                FixedLowerLimitValue = step.FixedLowerLimitValue.Value;
            }
            if (step.ForceThroughOrigin.HasValue)
            {
                ForceThroughOrigin = step.ForceThroughOrigin.Value;
            }
            if (step.Extrapolate.HasValue)
            {
                Extrapolate = step.Extrapolate.Value;
            }

            // UV /Vis handling:
            if (ParentItem != null && ParentItem.WavelengthInfo.WavelengthFormat == rd.WavelengthFormat.Absorption)
            {
                // Absorption data is fitted without a wavelength pair. The zeros are also written
                // back into the step so that it matches the properties.
                ExcitationWavelength = 0;
                EmissionWavelength = 0;

                step.EmissionWavelength = EmissionWavelength;
                step.ExcitationWavelength = ExcitationWavelength;
            }
            else if (ParentItem != null && ParentItem.WavelengthInfo.WavelengthFormat == rd.WavelengthFormat.ElectronLocationDirection)
            {
                // coming from UV/Vis we want to remove Wavelength info when fitting
                ExcitationWavelength = 0;
                EmissionWavelength = 0;

                step.EmissionWavelength = EmissionWavelength;
                step.ExcitationWavelength = ExcitationWavelength;
            }
            else
            {
                // This branch expects ParentItem to be non-null and both step wavelengths to have
                // values, since .Value on an empty nullable throws InvalidOperationException. Zero
                // on both sides means no pair was chosen, so the item's default single pair is
                // used.
                if (step.EmissionWavelength.Value == 0 && step.ExcitationWavelength.Value == 0)
                {
                    WavelengthPair pair = ParentItem.WavelengthInfo.GetDefaultSingleWavelengthPair();
                    // If there is no default pair, the properties keep their previous values and
                    // the step stays at zero.
                    if (pair != null)
                    {
                        ExcitationWavelength = pair.Ex;
                        EmissionWavelength = pair.Em;
                        step.EmissionWavelength = EmissionWavelength;
                        step.ExcitationWavelength = ExcitationWavelength;
                    }
                }
                else
                {
                    EmissionWavelength = step.EmissionWavelength.Value;
                    ExcitationWavelength = step.ExcitationWavelength.Value;
                }

            }

            // This assigns the step's own list, not a copy, so later changes to step.SampleGroups
            // are visible through FitGroups.
            FitGroups = step.SampleGroups;
            #endregion
            #region output parameters


            //if there is wavelength infomation in the data set then create a wavelength info string for the output parameter

            Item.WavelengthInfo = new WavelengthInfo(ExcitationWavelength, EmissionWavelength);

            // The output WavelengthInfo is built from the pair chosen above, so absorption and
            // electron-location items get (0, 0).
            Item.SetResultDataType(rd.ResultDataType.CurveFit, false); // if it fails the step can not continue
            #endregion
        }

        /// <summary>
        /// Do the calculation.
        /// </summary>
        /// <param name="rows">data handle containing input rows .</param>
        /// <param name="targetItem">The target item.</param>
        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // ValidateInputData clears Errors first, so each Calculate starts with an empty error
            // list. It returns false on the first unsupported data kind, and then no fitting
            // happens.
            if (!ValidateInputData())
                return false;
            // The ref parameter lets FilterRows replace the list with a filtered copy. Everything
            // after this line sees only rows for the selected wavelength pair.
            FilterRows(ref rows);

            // calculate fits for 1. standards and 2. all others if curve has to "disabled" etc.
            CreateCurveFits(rows);

            // Red errors raised while fitting do not change the return value of Calculate. They
            // reach callers only through Errors and CurveFitErrors.
            IEnumerable<ResultRow> targetRows = null;

            // fix for AB-1177
            var step = Step as rd.StandardCurveStep;
            // Step is null-checked because it may be a plain CurveFitStep rather than a
            // StandardCurveStep. In that case the else branch applies.
            if (step != null && step.UseSavedCurve != null && step.UseSavedCurve.Value)
            {
                // merge with Unknowns
                targetRows = rows.Where(r => r.Sample != null  && (r.Sample.SampleType == ps.SampleType.Unknown || r.Sample.SampleType == ps.SampleType.SampleBlank));
            }
            else
            {
                // for all other calculations we want to overwrite the standards
                targetRows = rows.Where(r => r.Sample != null && (r.Sample.SampleType == ps.SampleType.Unknown || r.Sample.SampleType == ps.SampleType.SampleBlank || r.Sample.SampleType == ps.SampleType.Standard));
            }

            // Mark all target rows, which are behind the sample type with .curvefit 
            FillTargetRows(targetRows);

            return true;
        }

        /// <summary>
        /// Builds a diagnostic table: the base columns plus FittedSignal, FittedConc, Residual and
        /// FitGroup, with one row per result row ordered by sample name.
        /// </summary>
        public override System.Data.DataTable DebugResultData(ResultItem item)
        {
            DataTable t = base.DebugResultData(item);
            // The ordering runs before the try block, so a row with a null Sample throws out of
            // this method instead of being caught below.
            var orderedRows = item.ResultData.OrderBy(row => row.Sample.Name).ToList();

            try
            {
                DataColumn col = new DataColumn();
                // Type.GetType with this name gives typeof(double), which makes the new columns
                // typed double columns.
                col.DataType = System.Type.GetType("System.Double");
                col.ColumnName = "FittedSignal";
                t.Columns.Add(col);

                DataColumn col2 = new DataColumn();
                col2.DataType = System.Type.GetType("System.Double");
                col2.ColumnName = "FittedConc";
                t.Columns.Add(col2);

                DataColumn col3 = new DataColumn();
                col3.DataType = System.Type.GetType("System.Double");
                col3.ColumnName = "Residual";
                t.Columns.Add(col3);

                DataColumn col4 = new DataColumn();
                col4.DataType = System.Type.GetType("System.String");
                col4.ColumnName = "FitGroup";
                t.Columns.Add(col4);


                // Clear removes only the rows that the base table already held and keeps its
                // columns, so every row is rebuilt below with the fit columns filled in.
                t.Clear();
                
                foreach (ResultRow row in orderedRows)
                {
                    DataRow newRow = t.NewRow();
                    newRow["Plate"] = row.Plate;
                    newRow["SampleType"] = row.Sample.SampleType.ToString();
                    newRow["SampleName"] = row.Sample.Name;
                    newRow["Replicate"] = row.ReplicateString;
                    newRow["Disabled"] = row.Disabled;
                    newRow["Conc."] = row.Concentration;
                    newRow["Dil.factor"] = row.DilutionFactor;
                    newRow["WL-Ex"] = row.ExcitationWavelength;
                    newRow["WL-Em"] = row.EmissionWavelength;
                    newRow["Iteration"] = row.Iteration;
                    newRow["P-value"] = row.ParentValue;
                    

                    // Group names are joined with "/" and the trailing slash is removed
                    // afterwards; for example "A/B/" becomes "A/B". No groups gives an empty
                    // string.
                    var groupString = string.Empty;
                    //string list
                    foreach (var group in row.SampleGroups)
                    {
                        groupString += group.Name + "/";
                    }
                    if (groupString.Length > 0)
                        groupString = groupString.Remove(groupString.Length - 1);

                    newRow["Group"] = groupString;
                    if (row.SpecificBlank == null)
                        newRow["Sp.Blank"] = "-";
                    else
                        newRow["Sp.Blank"] = row.SpecificBlank.Name;
                    // A row without a value shows NaN in the C-value column.
                    if (row.Value != null)
                        newRow["C-value"] = row.Value.Value;
                    else
                        newRow["C-value"] = double.NaN;

                    // A row that is not a CurveFitResultRow gives null here, and the next line
                    // throws. The catch below absorbs that, so the table keeps only the rows added
                    // before it.
                    var curveFitResultRow = row as CurveFitResultRow;
                    newRow["FitGroup"] = curveFitResultRow.FitGroup;
                    newRow["FittedSignal"] = curveFitResultRow.FittedSignal;
                    newRow["FittedConc"] = curveFitResultRow.FittedConcentration;
                    newRow["Residual"] = curveFitResultRow.Residual;
                    t.Rows.Add(newRow);
                }
            }
            
            catch (Exception)
            {
                // Printing out or tree length is not possible
            }

            // A table with exactly one row gets an extra blank row appended.
            if (t.Rows.Count == 1)
                t.Rows.Add(t.NewRow());
            return t;
        }

        /// <summary>
        /// Remove rows which are not eligible for curve fit calculations from passed rows
        /// </summary>
        /// <param name="rows"> Rows to filter</param>
        protected void FilterRows(ref List<ResultRow> rows)
        {
            // Single-wavelength items pass through unchanged. For multi-wavelength items, only
            // rows whose excitation and emission both equal the selected pair are kept.
            if (ParentItem.IsMultiWavelength)
            {
                rows = rows.Where(r => r.ExcitationWavelength == this.ExcitationWavelength && r.EmissionWavelength == this.EmissionWavelength).ToList();
            }
        }

        /// <summary>
        /// Validates the input data.
        /// </summary>
        /// <returns></returns>
        protected bool ValidateInputData()
        {
            // Clearing here resets the errors left from the previous calculation, including fit
            // errors and extrapolation warnings.
            Errors.Clear();

            // The checks run in a fixed order and the first match returns, so at most one error is
            // added per call.
            if (ParentItem.IsMultipoint)
            {
                Errors.Add(new ps.ValidationError()
                {
                    Category = ps.ValidationErrorCategory.DesignerError,
                    Severity = ps.Severity.Red,
                    Message = Calculations.MultipointDataNotSupported,
                    StepId = Step.Id
                });
                return false;
            }

            if (ParentItem.IsKinetic)
            {
                Errors.Add(new ps.ValidationError()
                {
                    Category = ps.ValidationErrorCategory.DesignerError,
                    Severity = ps.Severity.Red,
                    Message = Calculations.KineticDataNotSupported,
                    StepId = Step.Id
                });
                return false;
            }

            if (ParentItem.WavelengthInfo.IsSpectrum)
            {
                Errors.Add(new ps.ValidationError()
                {
                    Category = ps.ValidationErrorCategory.DesignerError,
                    Severity = ps.Severity.Red,
                    Message = Calculations.SpectralDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            // HasFlag is true whenever the General bit is set, even if other result data types are
            // combined with it.
            if (ParentItem.ResultDataType.HasFlag(rd.ResultDataType.General))
            {
                Errors.Add(new ps.ValidationError()
                {
                    Category = ps.ValidationErrorCategory.DesignerError,
                    Severity = ps.Severity.Red,
                    Message = Calculations.GeneralDataIncompatible,
                    Property = string.Empty,
                    StepId = Step.Id
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the curve fits for all groups in rows
        /// </summary>
        /// <param name="rows">Rows </param>
        protected void CreateCurveFits(List<ResultRow> rows)
        {
            // These arrays are reassigned for every group that has usable standards.
            // extrapolationData is only assigned, and only read, when Extrapolate is set.
            double[] concentrations = null;
            double[] averageValues = null;
            double[] extrapolationData = null;

            // group standard rows by sample group
            Dictionary<Guid, List<ResultRow>> standardSampleGroups;

            // The keys of this dictionary are the ids of the groups that get fitted. Everything
            // below, including the graph and standard-row dictionaries, uses these ids.
            standardSampleGroups = rows.GroupResultRowsBySampleGroup(FitGroups);

            // if no sample groups exist ...
            if (standardSampleGroups.Keys.Count == 0 && rows.Count > 0)
            {
                AddError(Calculations.NoTargetGroupDefined, "FitGroups", ps.Severity.Red);
            }

            bool noSuccessfulFits = true;

            // Clearing is needed because the Add calls below throw on a key that is already
            // present. It also drops fits left over from groups of an earlier run.
            GraphData.Clear();
            CurveFits.Clear();
            StandardRows.Clear();

            //for all samplegroups in the data set containing standard samples, create a curvefit
            foreach (var groupID in standardSampleGroups.Keys)
            {
                // The fit uses only Standard and Synthetic rows that are enabled, not saturated
                // and have a non-NaN value.
                var standards = from r in standardSampleGroups[groupID]
                                where (r.Sample.SampleType == ps.SampleType.Standard || r.Sample.SampleType == ps.SampleType.Synthetic) && !r.Disabled && !r.Saturated && !double.IsNaN(r.Value.Value)
                                select r;

                // A group with no usable standard gets no fit, no graph and no standard rows, and
                // it does not count as a successful fit.
                if (standards.Any())
                {
                    // get x- and y-values of fit points (averaged over the replicates)
                    var groupedStandards = from row in standards
                                           orderby row.Concentration ascending
                                           group row by new { row.Concentration };
                    var size = groupedStandards.Count();
                    concentrations = new double[size];
                    averageValues = new double[size];
                    if (Extrapolate)
                    {
                        // get y-values for Extrapolation points (separate from samples)
                        extrapolationData = (from r in standardSampleGroups[groupID] where (r.Sample.SampleType == ps.SampleType.Unknown || r.Sample.SampleType == ps.SampleType.SampleBlank) && !r.Disabled select r.Value.Value).OrderBy(r => r).Select(r => r).ToArray();
                    }
                    int count = 0;
                    foreach (var concentrationGroup in groupedStandards)
                    {
                        double value = concentrationGroup.Average(r => r.Value.Value);
                        concentrations[count] = concentrationGroup.First().Concentration;
                        averageValues[count] = value;
                        count++;
                    }

                    // choose fit method and calculate fit
                    // remark: make sure to set axistransformation before FitIt is called !
                    ICurveFit calcFit = null;
                    switch (FitType)
                    {
                        case rd.CurveFitTypes.Linear:
                            calcFit = new LinearRegressionFit(concentrations, averageValues, ForceThroughOrigin);
                            ((LinearRegressionFit)calcFit).IsExtrapolate = Extrapolate;
                            break;
                        case rd.CurveFitTypes.PolynomialQuadratic:
                            calcFit = new QuadraticPolynomialFit(concentrations, averageValues);
                            break;
                        case rd.CurveFitTypes.PolynomialCubic:
                            calcFit = new CubicPolynomialFit(concentrations, averageValues);
                            break;
                        case rd.CurveFitTypes.PolynomialQuartic:
                            calcFit = new QuarticPolynomialFit(concentrations, averageValues);
                            break;
                        case rd.CurveFitTypes.SplineLinear:
                            calcFit = new LinearSplineFit(concentrations, averageValues);
                            break;
                        case rd.CurveFitTypes.CustomLogistic:
                            // The asymptotes are the smallest and largest averaged signals; with
                            // averages [11, 20] they are 11 and 20. The array is never empty here,
                            // because at least one usable standard exists.
                            var lowerAsymptote = averageValues == null || averageValues.Length == 0 ? double.NaN : averageValues.Min();
                            var upperAsymptote = averageValues == null || averageValues.Length == 0 ? double.NaN : averageValues.Max();
                            calcFit = new CustomLogisticFit(concentrations, averageValues, lowerAsymptote, upperAsymptote);
                            break;
                        case rd.CurveFitTypes.FourParameterLogistic:
                            calcFit = new FourParameterLogisticFit(concentrations, averageValues);
                            break;
                        case rd.CurveFitTypes.FiveParameterLogistic:
                            calcFit = new FiveParameterLogisticFit(concentrations, averageValues);
                            break;
                        case rd.CurveFitTypes.SplineCubic:
                            calcFit = new CubicSplineFit(concentrations, averageValues, 0);
                            break;
                        case rd.CurveFitTypes.CustomLogisticWithLimits:
                            double fixedLowerLimit;
                            double fixedUpperLimit;

                            // NaN stands for "no fixed limit". A limit marked as automatic takes
                            // the min or max of the averaged signals, and otherwise the configured
                            // value is used.
                            if (HasFixedLowerLimit)
                            {
                                fixedLowerLimit = IsFixedLowerLimitAuto ? averageValues.Min() : this.FixedLowerLimitValue;
                            }
                            else
                            {
                                fixedLowerLimit = double.NaN;
                            }

                            if (HasFixedUpperLimit)
                            {
                                fixedUpperLimit = IsFixedUpperLimitAuto ? averageValues.Max() : this.FixedUpperLimitValue;
                            }
                            else
                            {
                                fixedUpperLimit = double.NaN;
                            }
                            // A comparison with NaN is false, so the error only fires when both
                            // limits are set and lower exceeds upper. For example, an automatic
                            // lower limit of 11 with a manual upper limit of 5 leaves calcFit
                            // null.
                            if (fixedLowerLimit > fixedUpperLimit)
                            {
                                AddError(Calculations.CurveFitCustomLogisticLimitsImpossible, null, ps.Severity.Red);
                            }
                            else
                            {
                                calcFit = new CustomLogisticFit(concentrations, averageValues, fixedLowerLimit, fixedUpperLimit);
                            }
                            break;
                        default:
                            // An unknown FitType throws out of CreateCurveFits and Calculate,
                            // after any fits made for earlier groups have been stored.
                            throw new ArgumentException("No such fit type!");
                    }
                    // Any red error already in Errors, from this group or an earlier one, ends the
                    // method here. Later groups are then not fitted and the no-success check at
                    // the end is skipped.
                    if (Errors.Any(e => e.Severity == ps.Severity.Red))
                    {
                        return;
                    }
                    // transformations must be set BEFORE FitIt
                    ((CurveFit)calcFit).XAxisTransformation = XAxisTransformation;
                    ((CurveFit)calcFit).YAxisTransformation = YAxisTransformation;

                    // A failed fit still goes through error processing, is stored in CurveFits and
                    // gets standard rows. It has no GraphData entry and no equation strings.
                    if (calcFit.FitIt())
                    {
                        #region FitOk
                        noSuccessfulFits = false;
                        GraphData graphData = new GraphData();
                        GraphData.Add(groupID, graphData);
                        // create the curve fit graph data
                        graphData.InterpolationCurve = CreateGraphData(calcFit, groupID, null, false);

                        if (Extrapolate)
                        {
                            // The extrapolation curve may widen the x range to cover the unknown
                            // signals. It is null when the Y axis is logarithmic and a signal is
                            // zero or negative.
                            graphData.ExtrapolationCurve = CreateGraphData(calcFit, groupID, extrapolationData, true);
                        }


                        // The flags reflect whichever CreateGraphData call ran last, which is the
                        // extrapolation curve when Extrapolate is set.
                        graphData.LogYWarning = _logYWarning;
                        graphData.LogXWarning = _logXWarning;

                        // The generic equation helpers fill this dictionary. It stays empty for
                        // fits that are neither PolynomialFit nor LogisticFit.
                        Dictionary<string, string> coefficients = new Dictionary<string, string>();

                        // create the symbolic representation of the equation
                        if (calcFit is PolynomialFit)
                        {
                            calcFit.EquationString = cs.EquationStrings.GetPolynomialEquationString(calcFit.Coefficients, (int)XAxisTransformation, (int)YAxisTransformation, -1);
                            calcFit.GenericEquationString = cs.EquationStrings.GetGenericPolynomialEquationString(calcFit.Coefficients, coefficients, (int)XAxisTransformation, (int)YAxisTransformation);
                        }
                        else if (calcFit is LogisticFit)
                        {
                            calcFit.EquationString = cs.EquationStrings.GetLogisticEquationString(calcFit.Coefficients, (int)XAxisTransformation, (int)YAxisTransformation, -1);
                            calcFit.GenericEquationString = cs.EquationStrings.GetGenericLogisticEquationString(calcFit.Coefficients, coefficients, (int)XAxisTransformation, (int)YAxisTransformation);
                        }
                        else
                        {
                            calcFit.EquationString = Calculations.CurveFitNoEquation;
                            calcFit.GenericEquationString = Calculations.CurveFitNoEquation;
                        }
                        calcFit.GenericEquationCoefficients = coefficients;
                        #endregion
                    }

                    //Get curveFit errors.
                    ProcessCurveFitErrors(groupID, calcFit);

                    // The fit is stored even when FitIt failed, so FillStandardRows and the
                    // subclass find an entry for every fitted group. They check IsFitOK where it
                    // matters.
                    CurveFits.Add(groupID, calcFit);

                    // if it's the first time we fit this standard curve, we need to fill the standard rows
                    var standardRows = from r in standardSampleGroups[groupID]
                                       where r.Sample.SampleType == ps.SampleType.Standard || r.Sample.SampleType == ps.SampleType.Synthetic
                                       select r;
                    this.FillStandardRows(standardRows.ToList(), groupID);
                }
            }
            // The group-level error is added only when not a single group produced a successful
            // fit and there was input.
            if (noSuccessfulFits && rows.Count > 0)
            {
                Errors.Add(new ps.ValidationError()
                {
                    Category = ps.ValidationErrorCategory.DesignerError,
                    Severity = ps.Severity.Red,
                    Message = Calculations.CurveFitUndefinedError,
                    StepId = Step.Id
                });
            }
        }
        /// <summary>
        /// Creates the graph data, info is saved in GraphData object
        /// </summary>
        /// <param name="fit"></param>
        /// <returns></returns>
        protected double[,] CreateGraphData(ICurveFit fit, Guid groupID, double[] targetSignals, bool extrapolation = false)
        {
            // The fit's arrays are copied so that the back-transforms below do not change the
            // values held by the fit.
            double[] x = new double[fit.XValues.Length];
            double[] y = new double[fit.YValues.Length];

            Array.Copy(fit.XValues, x, fit.XValues.Length);
            Array.Copy(fit.YValues, y, fit.YValues.Length);

            // Extrapolation is only for LinearRegressionFit + specific X & Y transformations
            // so we calculate the proper points

            if (XAxisTransformation == rd.ScaleType.Logarithmic)
            {
                // The fit holds x in log10 space, so plotting needs 10^x; for example 2 becomes
                // 100. The reciprocal branch maps 0.5 back to 2 in the same way.
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] = Math.Pow(10, x[i]);
                }
            }
            else if (XAxisTransformation == rd.ScaleType.Reciprocal)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] = 1 / x[i];
                }
            }

            if (YAxisTransformation == rd.ScaleType.Logarithmic)
            {
                for (int i = 0; i < y.Length; i++)
                {
                    y[i] = Math.Pow(10, y[i]);
                }
            }
            else if (YAxisTransformation == rd.ScaleType.Reciprocal)
            {
                for (int i = 0; i < y.Length; i++)
                {
                    y[i] = 1 / y[i];
                }
            }

            // The non-short-circuit & gives the same result as && here. Extrapolation points are
            // added only for linear regression fits with at least one target signal.
            if ((fit is LinearRegressionFit) & extrapolation && targetSignals != null && targetSignals.Length > 0)
            {
                double min = targetSignals.Min();
                double max = targetSignals.Max();

                //Check we don't have a log(0) or log(-1), and give a meaningful error message.

                if (min <= 0 || max <= 0)
                {
                    if (this.YAxisTransformation == rd.ScaleType.Logarithmic)
                    {
                        Errors.Add(new ps.ValidationError()
                        {
                            Category = ps.ValidationErrorCategory.DesignerError,
                            Severity = ps.Severity.Yellow,
                            SampleGroup = groupID,
                            Message = GetErrorMessage(ResultDataStructures.CurveFitError.LogarithmicYNegativeExtrapolation),
                            StepId = Step.Id
                        });
                        return null;
                    }
                }

                // The sign of the second coefficient decides the direction. On a rising curve the
                // lowest signal maps to the smallest x, and on a falling curve the highest one
                // does.
                bool isIncreasing = fit.Coefficients[1] > 0;

                double minX = isIncreasing ? fit.GetXGivenY(min, true) : fit.GetXGivenY(max, true);
                double maxX = isIncreasing ? fit.GetXGivenY(max, true) : fit.GetXGivenY(min, true);

                // The curve is widened to the left, never below zero. For example, x [1, 2, 4]
                // with minX -0.5 becomes [0, 1, 2, 4], with NaN as the paired y.
                if (minX < x.Min())
                {
                    if (minX < 0)
                        minX = 0;
                    x = new double[] { minX }.Concat(x).ToArray();
                    // this is an "x" value for the strikethrough part of the extrapolation graph
                    y = new double[] { double.NaN }.Concat(y).ToArray();
                }
                // Widening to the right works the same way, without any clamp.
                if (maxX > x.Max())
                {
                    x = x.Concat(new double[] { maxX }).ToArray();
                    // this is an "x" value for the strikethrough part of the extrapolation graph
                    y = y.Concat(new double[] { double.NaN }).ToArray();
                }
            }

            // Array.Sort(keys, items) reorders y together with x. This is needed because a
            // reciprocal back-transform reverses the order; for example, [1, 2, 4] becomes [1,
            // 0.5, 0.25].
            Array.Sort(x, y);

            int steps = 0;
            int realSteps = 0;
            if (x.Length == 0)
                return null;

            else if (x.Length == 1)
            {
                // A single x gives two points at the same x, because delta stays 0 when there is
                // no next value.
                steps = 1;
                realSteps = 1; // equals steps * number of x's
            }
            else
            {
                // For example, 5 x values give 150 / 4 = 37 steps and 148 increments, so 149
                // points. With more than 151 x values, steps becomes 0 and only the first point is
                // produced.
                steps = NUMBER_OF_DATAPOINTS / (x.Length - 1);
                realSteps = steps * (x.Length - 1);
            }



            // Row 0 of the result holds the x values and row 1 the fitted y values.
            double[,] points = new double[2, realSteps + 1];
            int m = -1;
            int xIndex = 0;
            double delta = 0;
            double xval = x[0];
            _logYWarning = false;
            _logXWarning = false;

            // The loop walks each interval in steps of equal size. For example, with x [1, 3, 4]
            // and 75 steps, it moves by 2/75 up to 3 and then by 1/75 up to 4, giving 151 points.
            for (int i = 0; i < realSteps + 1; i++)
            {
                double yval = fit.GetYGivenX(xval, false);
                // Only values that are zero or negative set the flags; a NaN y or x does not.
                if (yval <= 0)
                    _logYWarning = true;

                if (xval <= 0)
                    _logXWarning = true;

                points[0, i] = xval;
                points[1, i] = yval;
                // On the first pass m is -1, so delta is set to the first gap. A single x has no
                // gap, which leaves delta at 0.
                if (m == -1)
                {
                    xIndex++;
                    m = 0;
                    delta = xIndex < x.Length ? x[xIndex] - x[xIndex - 1] : 0;
                }
                // After steps increments, the walk moves on to the next interval. On the final
                // point there is no next gap, so delta is left unchanged.
                if (m >= steps)
                {
                    xIndex++;
                    m = 0;
                    if (i < realSteps)
                        delta = x[xIndex] - x[xIndex - 1];
                }
                m++;
                xval = xval + delta / steps;
            }
            return points;
        }

        /// <summary>
        /// Fill the standard rows of the curvefit.
        /// </summary>
        /// <param name="standards"></param>
        /// <param name="groupID"></param>
        protected bool FillStandardRows(IEnumerable<ResultRow> standards, Guid groupID)
        {
            // The first pass adds one average row per sample, built from that sample's first row.
            foreach (var standardgroup in standards.GroupBy(r => r.Sample))
            {
                // Only enabled, unsaturated, non-NaN replicates feed the average, SD and CV. This
                // matches the filter used for the fit input.
                double[] standardValues = (from s in standardgroup where !s.Disabled && !s.Saturated && !double.IsNaN(s.Value.Value) select s.Value.Value).ToArray();

                CurveFitAverageRow resultStandard = ResultRow.Construct<ResultRow, CurveFitAverageRow>(standardgroup.First());
                // If any replicate is enabled or unsaturated, the average row is marked that way.
                // Otherwise it keeps the flags of its first row.
                if (standardgroup.Any(r => r.Disabled == false))
                    resultStandard.Disabled = false;

                if (standardgroup.Any(r => r.Saturated == false))
                    resultStandard.Saturated = false;

                resultStandard.RowType = CurveFitRowType.StandardCurveAverage;

                resultStandard.AVG = cs.Statistics.Average(standardValues);
                resultStandard.CV = cs.Statistics.RSD(standardValues.ToList());
                resultStandard.SD = cs.Statistics.StandardDeviation(standardValues.ToList());

                // The fitted concentration comes from the averaged signal. The fitted signal is
                // evaluated at the nominal concentration, and only when the fit succeeded.
                resultStandard.FittedConcentration = CurveFits[groupID].GetXGivenY(resultStandard.AVG, Extrapolate);
                resultStandard.FittedSignal = (CurveFits[groupID].IsFitOK) ? CurveFits[groupID].GetYGivenX(resultStandard.Concentration, true) : double.NaN;
                resultStandard.ParentValue = resultStandard.AVG;

                // An infinite or negative fitted concentration becomes a NaN value. A NaN
                // concentration also ends up as NaN, because it fails both tests and passes
                // through unchanged.
                if (double.IsInfinity(resultStandard.FittedConcentration) || resultStandard.FittedConcentration < 0)
                {
                    resultStandard.Value = new ÜberValue() { Value = double.NaN };
                }
                else
                {
                    resultStandard.Value = new ÜberValue() { Value = resultStandard.FittedConcentration };
                }

                // Average rows go into StandardRows only. They are never added to Item.ResultData.
                if (StandardRows.ContainsKey(groupID))
                {
                    StandardRows[groupID].Add(resultStandard);
                }
                else
                {
                    StandardRows.Add(groupID, new List<CurveFitResultRow>() { resultStandard });
                }
            }

            // The second pass adds one point row per standard replicate, including disabled ones.
            // Each row's ParentValue is the raw signal.
            foreach (var standard in standards)
            {
                var resultStandard = ResultRow.Construct<ResultRow, CurveFitResultRow>(standard);
                resultStandard.ParentValue = standard.Value.Value;

                resultStandard.RowType = CurveFitRowType.StandardCurvePoint;
                resultStandard.FitGroup = groupID;
                // The row's groups are narrowed to the fitted group. The list holds null if the
                // sample has no group with this id.
                resultStandard.SampleGroups = new List<ps.SampleGroup>() { resultStandard.Sample.Groups.FirstOrDefault(g => g.Id == groupID) };
                
                resultStandard.FittedConcentration = CurveFits[groupID].GetXGivenY(resultStandard.ParentValue, Extrapolate);
                resultStandard.FittedSignal = CurveFits[groupID].IsFitOK ? CurveFits[groupID].GetYGivenX(resultStandard.Concentration, true) : double.NaN;

                if (double.IsInfinity(resultStandard.FittedConcentration) || resultStandard.FittedConcentration < 0)
                {
                    resultStandard.Value = new ÜberValue() { Value = double.NaN };
                }
                else
                {
                    resultStandard.Value = new ÜberValue() { Value = resultStandard.FittedConcentration };
                }

                if (StandardRows.ContainsKey(groupID))
                {
                    StandardRows[groupID].Add(resultStandard);
                }
                else
                {
                    StandardRows.Add(groupID, new List<CurveFitResultRow>() { resultStandard });
                }
                // With a saved curve, the point rows stay in StandardRows but are not added to
                // Item.ResultData.
                if (Step is rd.StandardCurveStep)
                {
                    var step = Step as rd.StandardCurveStep;
                    if (step.UseSavedCurve != null)
                    {
                        if (step.UseSavedCurve.Value)
                        {
                            // we don't want to save our control points
                            continue;
                        }
                    }
                }
                Item.ResultData.Add(resultStandard);
            }
            // The method returns true on every path that completes.
            return true;
        }

        /// <summary>
        /// Converts the error code of the CurveFit to a message that can be shown to the fitter
        /// </summary>
        /// <param name="type">Curve fit error code</param>
        /// <param name="aux">optional parameter used when error type is NotEnoughDatapoints</param>
        /// <returns></returns>
        protected virtual string GetErrorMessage(CurveFitError type, object aux = null)
        {
            // The aux argument is used only for NotEnoughDataPoints. There it must be a boxed int,
            // since unboxing null throws. Any code not listed here returns an empty string.
            switch (type)
            {
                case CurveFitError.AllSampleConcentraionsAreTheSame:
                    return Calculations.CurveFitSameConcentrations;
                case CurveFitError.NotEnoughDataPoints:
                    return string.Format(Calculations.CurveFitTooFewStandards, ((int)aux).ToString());
                case CurveFitError.UnknownError:
                case CurveFitError.InvalidArgument:
                case CurveFitError.CholeskyFailedBecauseMatrixNotPositiveDefinite:
                    return Calculations.CurveFitInvalidInputData;
                case CurveFitError.CholeskyFailedBecauseMatrixSingularPositiveSemiDefinite:
                case CurveFitError.ExcessiveIterationsInCGDueToIll_conditionedMatrix:
                    return Calculations.CurveFitUndefinedError;
                case CurveFitError.MaximumIterationsReached:
                    return Calculations.CurveFitMaxIterationsReached;
                case CurveFitError.LogarithmicXNegative:
                    return Calculations.CurveFitLogarithmicXNegative;
                case CurveFitError.ReciprocalXZero:
                    return Calculations.CurveFitReciprocalXZero;
                case CurveFitError.LogarithmicYNegative:
                    return Calculations.CurveFitLogarithmicYNegative;
                case CurveFitError.LogarithmicYNegativeExtrapolation:
                    return Calculations.CurveFitLogarithmicYNegativeExtrapolation;
                case CurveFitError.ReciprocalYZero:
                    return Calculations.CurveFitReciprocalYZero;
                case CurveFitError.CustomLogisticLimitsImpossible:
                    return Calculations.CurveFitCustomLogisticLimitsImpossible;
                case CurveFitError.MultipleRoots:
                    return Calculations.CurveFitMultipleRoots;
                case CurveFitError.LowR2:
                    return Calculations.CurveFitLowR2;
            }
            return String.Empty;
        }

        /// <summary>
        /// Process errors and insert into Errors list and CurveFitErrors list.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="fit">The fit.</param>
        private void ProcessCurveFitErrors(Guid group, ICurveFit fit)
        {
            // Each error code on the fit becomes one ValidationError tagged with the group. All of
            // them are yellow except CustomLogisticLimitsImpossible, which is red and carries no
            // group.
            foreach (CurveFitError error in fit.State.Errors)
            {
                switch (error)
                {
                    case CurveFitError.AllSampleConcentraionsAreTheSame:
                        Errors.Add(new ps.ValidationError() {Category = ps.ValidationErrorCategory.DesignerError,Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), SampleGroup = group, StepId = Step.Id });
                        break;
                    case CurveFitError.NotEnoughDataPoints:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, SampleGroup = group, Message = GetErrorMessage(error, fit.NumberOfNeededDatapoints), StepId = Step.Id });
                        break;
                    case CurveFitError.UnknownError:
                    case CurveFitError.InvalidArgument:
                    case CurveFitError.CholeskyFailedBecauseMatrixNotPositiveDefinite:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), SampleGroup = group, StepId = Step.Id });
                        break;
                    case CurveFitError.MaximumIterationsReached:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, SampleGroup = group, Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), StepId = Step.Id });
                        break;
                    case CurveFitError.LogarithmicXNegative:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), SampleGroup = group, StepId = Step.Id });
                        break;
                    case CurveFitError.ReciprocalXZero:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), SampleGroup = group, StepId = Step.Id });
                        break;
                    case CurveFitError.LogarithmicYNegative:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), SampleGroup = group, StepId = Step.Id });
                        break;
                    case CurveFitError.ReciprocalYZero:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, Message = GetErrorMessage(error), SampleGroup = group, StepId = Step.Id });
                        break;
                    case CurveFitError.CustomLogisticLimitsImpossible:
                        // A red error added here does not stop this group. The red-error check in
                        // CreateCurveFits then stops the loop at the next group with usable
                        // standards.
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Red, Message = GetErrorMessage(error), StepId = Step.Id });
                        break;
                    default:
                        Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, SampleGroup = group, Message = GetErrorMessage(error), StepId = Step.Id });
                        break;
                }
            }
            // This check runs whether or not the fit succeeded. It relies on RSquared for failed
            // fits, where NaN adds no warning.
            if (fit.RSquared < LOW_R2_LIMIT)
                Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, SampleGroup = group, Message = GetErrorMessage(ResultDataStructures.CurveFitError.LowR2, group), StepId = Step.Id });
            if (fit.HasMultipleRoots)
                Errors.Add(new ps.ValidationError() { Category = ps.ValidationErrorCategory.DesignerError, Severity = ps.Severity.Yellow, SampleGroup = group, Message = GetErrorMessage(ResultDataStructures.CurveFitError.MultipleRoots, group), StepId = Step.Id });
        }

        /// <summary>
        /// Get all unique sample groups from the passed rows
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        private Dictionary<Guid, ps.SampleGroup> GetAllSampleGroups(List<ResultRow> rows)
        {
            // Groups are de-duplicated by Id, and the first instance seen for each id is kept.
            Dictionary<Guid, ps.SampleGroup> allSampleGroups = new Dictionary<Guid, ps.SampleGroup>();

            // Construct a dictionary of Sample groups
            foreach (ResultRow row in rows)
            {
                foreach (ps.SampleGroup group in row.SampleGroups)
                {
                    if (!allSampleGroups.Keys.Contains(group.Id))
                    {
                        allSampleGroups.Add(group.Id, group);
                    }
                }
            }

            return allSampleGroups;
        }
        /// <summary>
        /// Determines whether the specified type is logistic.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified type is logistic; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLogistic(rd.CurveFitTypes type)
        {
            // Exactly these four fit types count as logistic. For them, RetrieveStepParameters
            // forces a linear X axis.
            if (type == rd.CurveFitTypes.FiveParameterLogistic || type== rd.CurveFitTypes.CustomLogisticWithLimits || type == rd.CurveFitTypes.FourParameterLogistic || type == rd.CurveFitTypes.CustomLogistic)
            {
                return true;
            }
            return false;
        }
    }
}
