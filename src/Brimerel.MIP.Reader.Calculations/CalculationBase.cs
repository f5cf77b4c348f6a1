namespace Brimerel.MIP.Reader.Calculations
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Calculations.Resources;
    using Brimerel.MIP.Reader.ResultDataStructures;
    #endregion

    /// <summary>
    /// Base class for calculations
    /// </summary>
    public abstract class CalculationBase : ICalculation
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationBase"/> class. 
        /// Initializes
        /// </summary>
        public CalculationBase()
        {
            // The DefaultError field initializer runs before this constructor body, so it already
            // exists here. Errors starts out holding it, which means a calculation that never runs
            // still reports "not calculated".
            this.Item = new ResultItem();
            this.Item.ResultData = new List<ResultRow>();
            this.Errors = new List<ValidationError>
            {
              this.DefaultError
            };
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets ParentItem
        /// </summary>
        public ResultItem ParentItem { get; set; }

        /// <summary>
        /// Gets or sets Item
        /// </summary>
        public ResultItem Item { get; set; }

        /// <summary>
        /// Gets or sets Errors
        /// </summary>
        public List<ValidationError> Errors { get; set; }

        /// <summary>
        /// Gets or sets PlateLayout
        /// </summary>
        public PlateLayout PlateLayout { get; set; }

        /// <summary>
        /// Gets or sets Protocol
        /// </summary>
        public Protocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets Step
        /// </summary>
        public Step Step { get; set; }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Initialize calculation
        /// </summary>
        public virtual void Initialize()
        {
            // Step must be set before this call. Setting StepId here ties the default "not
            // calculated" error to this step.
            this.DefaultError.StepId = this.Step.Id;

            // Set up result item for top level calculations
            if (this.Step.Parent == null)
            {
                // Initialize as base data
                this.Item.TechnologyType = MeasurementSuperTechnologyType.Base;
            }
            else
            {
                // A child step starts from a clone of the parent's wavelength info instead of
                // holding the parent's instance. ParentItem and its WavelengthInfo must be
                // non-null whenever Step.Parent is set.
                this.Item.WavelengthInfo = (WavelengthInfo)this.ParentItem.WavelengthInfo.Clone();
            }
        }

        /// <summary>
        /// Calculate
        /// </summary>
        /// <returns>
        /// TRUE - success, FALSE - fail
        /// </returns>
        public virtual bool Calculate()
        {
            // A calculation without a parent item has no input rows, so it fails without changing
            // Errors.
            if (this.ParentItem == null)
            {
                return false;
            }

            // Only parent rows that have a Sample are passed on. ToList builds a new list, so the
            // derived calculation never receives the parent's own ResultData list.
            return this.Calculate(this.ParentItem.ResultData.Where(r => r.Sample != null).ToList(), this.Item);
        }

        /// <summary>
        /// Debug view for results
        /// </summary>
        /// <param name="item">
        /// Result item
        /// </param>
        /// <returns>
        /// Data table
        /// </returns>
        public virtual DataTable DebugResultData(ResultItem item)
        {
            // A null ResultData gives a null table rather than an empty one.
            if (item.ResultData == null)
            {
                return null;
            }

            return this.DebugResultData(item.ResultData);
        }

        /// <summary>
        /// Debug view for results
        /// </summary>
        /// <param name="resultRows">
        /// Result rows
        /// </param>
        /// <returns>
        /// Data table
        /// </returns>
        public virtual DataTable DebugResultData(List<ResultRow> resultRows)
        {
            // Assign Dictionaries to DataTable
            var result = new DataTable("ResultData");

            // Rows without a Sample sort on a null name, which the default string comparer places
            // before every named sample.
            var orderedResultRows = resultRows.OrderBy(row => row.Sample?.Name).ThenBy(row => row.ReplicateString).ToList();

            // Any exception while building the table stops population. The rows added so far are
            // still returned.
            try
            {
                var pl = new DataColumn();
                pl.DataType = Type.GetType("System.String"); 
                pl.ColumnName = "Plate";
                result.Columns.Add(pl);

                var wc = new DataColumn();
                wc.DataType = Type.GetType("System.String");
                wc.ColumnName = "Well";
                result.Columns.Add(wc);

                var sn = new DataColumn();
                sn.DataType = Type.GetType("System.String");
                sn.ColumnName = "SampleName";
                result.Columns.Add(sn);

                var rp = new DataColumn();
                rp.DataType = Type.GetType("System.String");
                rp.ColumnName = "Replicate";
                result.Columns.Add(rp);

                var sb = new DataColumn();
                sb.DataType = Type.GetType("System.String");
                sb.ColumnName = "Sp.Blank";
                result.Columns.Add(sb);

                var st = new DataColumn();
                st.DataType = Type.GetType("System.String");
                st.ColumnName = "SampleType";
                result.Columns.Add(st);

                var sg = new DataColumn();
                sg.DataType = Type.GetType("System.String"); 
                sg.ColumnName = "Group";
                result.Columns.Add(sg);

                var cn = new DataColumn();
                cn.DataType = Type.GetType("System.Double"); 
                cn.ColumnName = "Conc.";
                result.Columns.Add(cn);

                var df = new DataColumn();
                df.DataType = Type.GetType("System.Double"); 
                df.ColumnName = "Dil.Factor";
                result.Columns.Add(df);

                var we = new DataColumn();
                we.DataType = Type.GetType("System.Double");
                we.ColumnName = "WL-Ex";
                result.Columns.Add(we);

                var wem = new DataColumn();
                wem.DataType = Type.GetType("System.Double");
                wem.ColumnName = "WL-Em";
                result.Columns.Add(wem);
                
                var it = new DataColumn();
                it.DataType = Type.GetType("System.Int32");
                it.ColumnName = "Iteration";
                result.Columns.Add(it);

                var pvalue = new DataColumn();
                pvalue.DataType = Type.GetType("System.Double");
                pvalue.ColumnName = "P-value";
                result.Columns.Add(pvalue);

                var cvalue = new DataColumn();
                cvalue.DataType = Type.GetType("System.Double");
                cvalue.ColumnName = "C-value";
                result.Columns.Add(cvalue);

                var db = new DataColumn();
                db.DataType = Type.GetType("System.Boolean"); 
                db.ColumnName = "Disabled";
                result.Columns.Add(db);

                // Populate DataTable
                foreach (var res in orderedResultRows)
                {
                    var dr = result.NewRow();
                    // The well label is built from its grid position, e.g. X=3, Y=5 gives "x3-y5".
                    // It is "-" when the row has no well.
                    var well = (res.Well == null) ? "-" : string.Format("x{0}-y{1}", res.Well.WellLocationX, res.Well.WellLocationY);
                    dr["Well"] = well;
                    dr["Plate"] = res.Plate;
                    dr["SampleType"] = res.Sample == null ? "-" : res.Sample.SampleType.ToString();

                    var groups = string.Empty;
                    foreach (var group in res.SampleGroups)
                    {
                        // Groups are joined with "/", e.g. A and B give "A/B/" here and "A/B"
                        // after the trim below.
                        groups += group.Name + "/";
                    }

                    // This guard skips the trim when there are no groups, since Remove(-1) would
                    // throw. Those rows get an empty Group.
                    if (groups.Length != 0)
                    {
                        groups = groups.Remove(groups.Length - 1);
                    }

                    dr["Group"] = groups;
                    dr["Disabled"] = res.Disabled;
                    dr["SampleName"] = res.Sample == null ? "-" : res.Sample.Name;
                    dr["Replicate"] = res.ReplicateString;
                    dr["Sp.Blank"] = res.SpecificBlank == null ? "-" : res.SpecificBlank.Name;
                    dr["Conc."] = res.Concentration;
                    dr["Dil.factor"] = res.DilutionFactor;
                    dr["WL-Ex"] = res.ExcitationWavelength;
                    dr["WL-Em"] = res.EmissionWavelength;
                    dr["Iteration"] = res.Iteration;
                    dr["P-value"] = res.ParentValue;
                    // The column is typed double, so a missing value is shown as NaN.
                    dr["C-value"] = res.Value == null ? double.NaN : res.Value.Value;
                  
                    result.Rows.Add(dr);
                }
            }
            catch (Exception)
            {
                // Just ignore
            }

            // For some reason the PlateContentGridView doesn't work unless more than one row exists... 
            if (result.Rows.Count == 1)
            {
                // The padding row is empty, with every column DBNull.
                result.Rows.Add(result.NewRow());
            }

            return result;
        }

        /// <summary>
        /// Debug view for results
        /// </summary>
        /// <returns>
        /// DataTable presentation
        /// </returns>
        public virtual DataTable DebugResultData()
        {
            return this.DebugResultData(this.Item);
        }

        /// <summary>
        /// Perform calculation operation.
        /// Input rows and output result
        /// </summary>
        /// <param name="rows">Result rows</param>
        /// <param name="targetItem">Result item</param>
        /// <returns>True if calculation succeeds</returns>
        public abstract bool Calculate(List<ResultRow> rows, ResultItem targetItem);

        /// <summary>
        /// Retrieve step parameters
        /// </summary>
        /// <param name="tree">
        /// Tree
        /// </param>
        public virtual void RetrieveStepParameters(ResultTree tree)
        {
            // A child step takes the kinetic, multipoint and polarization flags, the data type and
            // a fresh wavelength clone from its parent. This overwrites anything Initialize set.
            if (this.ParentItem != null)
            {
                // Inherit from parent
                this.Item.IsKinetic = this.ParentItem.IsKinetic;
                this.Item.IsMultipoint = this.ParentItem.IsMultipoint;
                this.Item.IsPolarization = this.ParentItem.IsPolarization;
                this.Item.WavelengthInfo = (WavelengthInfo)this.ParentItem.WavelengthInfo.Clone();
                this.Item.ResultDataType = this.ParentItem.ResultDataType;
            }
            else
            {
                // A top-level item keeps any existing wavelength info and only receives an empty
                // one when none is set.
                if (this.Item.WavelengthInfo == null)
                {
                    this.Item.WavelengthInfo = new WavelengthInfo();
                }
            }
        }

        /// <summary>
        /// Log operation done in calculation
        /// </summary>
        /// <param name="timestamp">Timestamp to describe log action</param>
        public virtual void LogResult(string timestamp = null)
        {
        }
        #endregion

        /// <summary>
        /// Add error to be reported in error handling
        /// </summary>
        /// <param name="message">
        /// Message
        /// </param>
        /// <param name="property">
        /// Error property name
        /// </param>
        /// <param name="severity">
        /// Error severity
        /// </param>
        /// <param name="sampleGroup">
        /// Sample group
        /// </param>
        protected void AddError(string message, string property = null, Severity severity = Severity.Error, Guid sampleGroup = default(Guid))
        {
            // Step must be set before this is called. The default Guid for sampleGroup means the
            // error is not tied to a group.
            this.Errors.Add(new ValidationError
            {
                Category = ValidationErrorCategory.General,
                StepId = this.Step.Id,
                Severity = severity,
                Property = property,
                SampleGroup = sampleGroup,
                Message = message
            });
        }
        #region Fields

        /// <summary>
        /// Default error
        /// </summary>
        protected readonly ValidationError DefaultError = new ValidationError
        {
            Category = ValidationErrorCategory.General,
            Severity = Severity.Error,
            Property = null,
            Message = Calculations.GeneralNotCalculated
        };
        #endregion
        #region Private Fields

        /// <summary>
        /// Flag to determine whether logging is in use
        /// </summary>
        private bool _loggingInUse;
        #endregion
    }
}
