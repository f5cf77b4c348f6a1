/*
 * Builds the row data a formula calculator reads for each formula variable. A derived class
 * supplies the rows of a step through CollectRows. Update then rebuilds three maps keyed by
 * variable name: the variable itself, its filtered rows, and the result field to read. Rows are
 * filtered by sample group and wavelength. They are then passed through as they are, narrowed to
 * one replicate of a sample, or averaged across a sample's replicates into new rows. Update must
 * run before GetData and GetField return data for a variable, and it stops at the first variable
 * whose data fails.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.General.FormulaCalculator;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Calculations.UberAssay;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Reader.ResultDataStructures.Kinetic;
using Brimerel.MIP.Reader.ResultDataStructures.Kinetic.PlateLevel;
using Brimerel.MIP.Reader.ResultDataStructures.UberAssay;
using Brimerel.MIP.Reader.ResultDataStructures.UberAssay.ReadLevel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Reader.Calculations
{
    public abstract class FormulaVariableProviderBase : IFormulaVariableProvider
    {
        #region fields

        /// <summary>
        /// Replaced as a whole in Update; when several variables share a name, only the first one
        /// is kept.
        /// </summary>
        private IDictionary<string, FormulaVariable> _variableMap = new Dictionary<string, FormulaVariable>();
        /// <summary>
        /// Filled in Update in list order, so after a failure the later variables have no entry and
        /// GetData throws for them.
        /// </summary>
        private IDictionary<string, List<ResultRow>> _variableData = new Dictionary<string, List<ResultRow>>();
        /// <summary>
        /// Sample-average variables map to Value, because averaging has already written the result
        /// into each row's Value.
        /// </summary>
        private IDictionary<string, ResultField> _variableFieldMap = new Dictionary<string, ResultField>();

        #endregion

        #region constructors

        public FormulaVariableProviderBase()
        {
            SetSaturatedToNan = false;
        }

        #endregion

        #region properties

        /// <summary>
        /// Both properties build a new list on each call, so changing the returned list does not
        /// change the provider.
        /// </summary>
        public IList<string> VariableSymbols => _variableMap.Keys.ToList();
        public IList<FormulaVariable> Variables => _variableMap.Values.ToList();
        /// <summary>
        /// When null, FilterData applies no sample group filter.
        /// </summary>
        public SampleGroup SampleGroup { get; protected set; }
        public bool SetSaturatedToNan { get; set; }

        /// <summary>
        /// When set, its kinetic and multiwavelength flags replace the ones CollectRows reports.
        /// </summary>
        public ResultItem ParentItem { get; set; }


        #endregion

        public bool IsVariable(string name)
        {
            return _variableMap.Keys.Contains(name);
        }

        public FormulaVariable GetVariable(string name)
        {
            // Throws KeyNotFoundException for an unknown name; use IsVariable to check first.
            return _variableMap[name];
        }

        public ResultField GetField(string variableName)
        {
            // Falls back to ResultField.Value when the name has no entry, for example before
            // Update or after RemoveVariable.
            return _variableFieldMap.ContainsKey(variableName) ? _variableFieldMap[variableName] : ResultField.Value;
        }

        public void RemoveVariable(string name)
        {
            // Removes the name from all three maps so they stay in step.
            _variableMap.Remove(name);
            _variableData.Remove(name);
            _variableFieldMap.Remove(name);
        }


        public List<ResultRow> GetData(string variableName)
        {
            List<ResultRow> rows;
            if (!_variableData.TryGetValue(variableName, out rows))
            {
                throw new ArgumentException(string.Format("Data for variable '{0}' not found", variableName));
            }
            return rows;
        }

        /// <summary>
        /// Call this method to refresh data and restart the evaluation
        /// </summary>
        protected bool Update(List<FormulaVariable> variables, out string error)
        {
            error = null;
            
            //All unique variables in the current calculation
            _variableMap = variables
                .GroupBy(x => x.Name)
                .ToDictionary(x => x.Key, x => x.First());

            _variableData.Clear();
            _variableFieldMap.Clear();
            // Loops over the original list, not the deduplicated map, so a repeated name is
            // processed again and its later rows overwrite the earlier ones.
            foreach (var variable in variables)
            {
                if (!CreateVariableData(variable, out error))
                {
                    // Keeps the error of the failing variable and skips the rest, so Update
                    // returns false.
                    break;
                }
            }

            //Return error info
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// The caller passes both flags in as true; an implementation may clear them to describe
        /// the rows it returns.
        /// </summary>
        protected abstract List<ResultRow> CollectRows(Step step, ref bool isKinetic, ref bool isMultiwavelength);

        protected virtual List<ResultRow> GetSampleAverageRows(IEnumerable<ResultRow> rows, Sample sample, ResultField field, out string error, bool checkIteration, bool checkWavelength)
        {
            error = null;
            // Groups the sample's valid rows by replicate id, and rows without a replicate go
            // under Guid.Empty; each group is expected to hold one row per iteration or
            // wavelength.
            var replicates = rows
                .Where(x => x.Sample != null && x.Sample.Id == sample.Id) //replicates (if any) for sample
                .Where(x => ResultRowCalculationKnowledge.IsValid(x)) //with valid data
                .GroupBy(x => x.Replicate != null ? x.Replicate.Id : Guid.Empty) //keys: id of replicate; key for null replicate is empty guid
                .ToDictionary(x => x.Key, y => y.ToList()); //resulting in double (or more?) lists of equal length for replicates
            // A sample with no valid rows gives an empty list with no error, so the variable
            // simply has no data.
            if (replicates.Count() == 0) //empty lists mean no valid data => skip this sample!
            {
                return new List<ResultRow>();
            }
            // Rows without a replicate are allowed only when they form the single group; mixing
            // them with real replicates is an error.
            if (replicates.Keys.Any(x => x == Guid.Empty)
                && replicates.Count() != 1)//Only one list should have emtpy guid as key = null replicate)
            {
                error = Resources.Calculations.FormulaVariableSampleAverageInvalidReplicates;
                return new List<ResultRow>();
            }
            // Example: replicate A has 3 rows and B has 2, so rowCount is 3, B does not match, and
            // the dimension mismatch error is returned.
            int rowCount = replicates.Values.Max(x => x.Count);
            if (replicates.Values.Any(x => x.Count != rowCount)) //Dimension mismatch can occur when at least one sample in different loc has data, e.g. outside of calc location
            {
                error = Resources.Calculations.FormulaVariableSampleAverageDataDimensionMismatch;
                return new List<ResultRow>();
            }
            List<ResultRow> resultRows = new List<ResultRow>(); //we calculate one row for each nth iteration over all lists, if all corresponding rows: for any i't i => check row.Iteration[i] == row.Iteration[j] where i != j (cross- j or straight sample averaging happens)
            for (int i = 0; i < rowCount; i++)
            {
                // Rows are paired by position i across the groups, so each group's order must line
                // up; the new row takes plate, wavelengths and iteration from the first group's
                // row.
                var firstRow = replicates.Values.First()[i];
                var currentReplicateRows = replicates.Values.Select(x => x[i]).ToList();
                if (!DoReplicateRowsMatch(currentReplicateRows, out error, checkIteration, checkWavelength)) //fills error
                {
                    return new List<ResultRow>();
                }
                //same values of all replicates are valid
                double currentResult = currentReplicateRows.All(x => ResultRowCalculationKnowledge.IsValid(x)) ? currentReplicateRows.Average(x => x.GetValue(field)) : double.NaN;
                // Creates the same runtime type as the source row, so every row type used here
                // needs a public parameterless constructor.
                var currentResultRow = (ResultRow)Activator.CreateInstance(firstRow.GetType());
                currentResultRow.Plate = firstRow.Plate;
                currentResultRow.Id = Guid.NewGuid();
                currentResultRow.EmissionWavelength = firstRow.EmissionWavelength;
                currentResultRow.ExcitationWavelength = firstRow.ExcitationWavelength;
                currentResultRow.Iteration = firstRow.Iteration;
                currentResultRow.SampleGroups = sample.Groups;
                currentResultRow.Sample = sample; //OBSOLETE
                currentResultRow.Well = null; //OBSOLETE
                currentResultRow.MeasurementTime = 0; //OBSOLETE
                // Example: replicate values 2.0 and 4.0 at position i give a Value of 3.0 for the
                // averaged row.
                currentResultRow.Value = new ÜberValue() { Value = currentResult };
                currentResultRow.ResultId = Guid.NewGuid();
                // The averaged row is disabled or saturated if any of its replicate rows is.
                currentResultRow.Disabled = currentReplicateRows.Any(x => x.Disabled);
                currentResultRow.Saturated = currentReplicateRows.Any(x => x.Saturated);
                resultRows.Add(currentResultRow);
            }
            return resultRows;
        }

        #region privates
        private bool CreateVariableData(FormulaVariable variable, out string error)
        {
            // Both flags start as true and may be changed by CollectRows; ParentItem, when set,
            // decides them instead.
            bool isKinetic = true;
            bool isMultiwavelength = true;
            List<ResultRow> rows = CollectRows(variable.DataSourceStep, ref isKinetic, ref isMultiwavelength);
            if (ParentItem != null)
            {
                isKinetic = ParentItem.IsKinetic;
                isMultiwavelength = ParentItem.WavelengthInfo.IsMultiWavelength;
            }
            //apply sample filter:
            _variableData[variable.Name] = FilterData(rows, variable, out error, isKinetic, isMultiwavelength); //returns empty list if error occurs
            UpdateResultFieldMap(variable);
            if (!string.IsNullOrEmpty(error))
            {
                // Replaces the detailed FilterData message with a general one naming the step and
                // the variable.
                error = string.Format(Resources.Calculations.FormulaVariableError, variable.DataSourceStep?.Name, variable.Name);
            }
            return string.IsNullOrEmpty(error);
        }

        private void UpdateResultFieldMap(FormulaVariable variable)
        {
            //its is too late now to calculate average so we just remember to use value in this case
            _variableFieldMap[variable.Name] = IsSampleAverage(variable) ? ResultField.Value : variable.Field;
        }

        private List<ResultRow> FilterData(List<ResultRow> rows, FormulaVariable variable, out string error, bool checkIteration, bool checkWavelength)
        {
            error = null;
            // The sample group filter needs every row's SampleGroups to be non-null; each
            // wavelength filter applies only when the variable sets that wavelength.
            var relevantData = (SampleGroup == null ? rows : rows.Where(x => x.SampleGroups.Any(sg => sg.Id == SampleGroup.Id))) //apply sample group filter if set
                    .Where(x => (!variable.EmissionWavelength.HasValue || variable.EmissionWavelength.Value == x.EmissionWavelength) && (!variable.ExcitationWavelength.HasValue || variable.ExcitationWavelength.Value == x.ExcitationWavelength)); //apply wavelenght filter if set
            // Three cases follow: with no sample, all filtered rows are returned; a sample without
            // a replicate is averaged; a sample with a replicate gives that replicate's valid
            // rows.
            if (variable.Sample == null)
            {
                if (variable.IsResultFieldRelevant())
                {
                    var relevantRows = new List<ResultRow>();
                    foreach (var resultRow in relevantData)
                    {
                        // Works on clones, so the chosen field is written into the clone's Value
                        // and the source rows keep their own values.
                        var tempRow = resultRow.Clone(false);
                        tempRow.Value = new ÜberValue() { Value = resultRow.GetValue(variable.Field) };
                        relevantRows.Add(tempRow);
                    }
                    return relevantRows; //no sample filter (averaging) is needed
                }
                else
                {
                    return relevantData.ToList();
                }
            }
            if (variable.Replicate == null)
            {
                return GetSampleAverageRows(relevantData, variable.Sample, variable.Field, out error, checkIteration, checkWavelength); //fills error
            }
            // Unlike the no-sample branch, invalid rows and rows without a sample or replicate are
            // dropped here.
            var sampleData = relevantData.Where(x => ResultRowCalculationKnowledge.IsValid(x) //no null rows
                     && x.Sample != null && x.Sample.Id == variable.Sample.Id //no null sample, correct sample
                     && x.Replicate != null && x.Replicate.Id == variable.Replicate.Id); //no null replicate, correct replicate
            if (variable.IsResultFieldRelevant())
            {
                var relevantRows = new List<ResultRow>();
                foreach (var resultRow in sampleData)
                {
                    var tempRow = resultRow.Clone(false);
                    tempRow.Value = new ÜberValue() { Value = resultRow.GetValue(variable.Field) };
                    relevantRows.Add(tempRow);
                }
                return relevantRows; //no sample filter (averaging) is needed
            }
            else
            {
                return sampleData.ToList();
            }
        }

        private bool IsSampleAverage(FormulaVariable variable)
        {
            return variable.Sample != null && variable.Replicate == null;
        }

        private bool DoReplicateRowsMatch(List<ResultRow> replicateRows, out string error, bool checkIteration = true, bool checkWavelength = true)
        {
            //to allow cross/straight measurement checks (whether they occurred) we only check for kinetic and multiwavelength (which are always true now)
            error = null;
            // An empty list counts as a match.
            var firstRow = replicateRows.FirstOrDefault();
            if(firstRow == null)
            {
                return true;
            }
            // Iteration is checked before wavelength, so only one mismatch error is reported even
            // if both differ.
            if (checkIteration &&
                replicateRows.Any(x => x.Iteration != firstRow.Iteration))
            {
                error = Resources.Calculations.FormulaVariableSampleAverageIterationMismatch;
            }
            else if (checkWavelength &&
                replicateRows.Any(x => x.EmissionWavelength != firstRow.EmissionWavelength ||
                x.ExcitationWavelength != firstRow.ExcitationWavelength))
            {
                error = Resources.Calculations.FormulaVariableSampleAverageWavelengthMismatch;
            }
            return string.IsNullOrEmpty(error);
        }
        #endregion
    }
}
