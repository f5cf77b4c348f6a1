using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl.Calculator
{
    /// <summary>
    /// FormulaVariableProvider for the quality control step
    /// </summary>
    public class QualityControlFormulaVariableProvider
    {
        /// <summary>
        /// Keys here and in _variableData are the same variable names; the map holds definitions
        /// and the data holds values.
        /// </summary>
        IDictionary<string, FormulaVariable> _variableMap = new Dictionary<string, FormulaVariable>();
        IDictionary<string, List<double>> _variableData = new Dictionary<string, List<double>>();
        /// <summary>
        /// Sample and replicate names are kept apart, in insertion order, for rules that address
        /// all samples or every replicate.
        /// </summary>
        List<string> _sampleVariables = new List<string>();
        List<string> _replicateVariables = new List<string>();

        /// <summary>
        /// Gets or sets the result item, that the variables are extracted from
        /// </summary>
        public ResultItem ParentItem { get; set; }

        /// <summary>
        /// Gets a list of all the variable symbols
        /// </summary>
        public IList<string> VariableSymbols
        {
            get { return _variableMap.Keys.ToList(); }
        }

        /// <summary>
        /// Gets a list of all the variables
        /// </summary>
        public IList<FormulaVariable> Variables
        {
            get { return _variableMap.Values.ToList(); }
        }

        /// <summary>
        /// Get all the sample variables
        /// </summary>
        public IEnumerable<string> AllSampleVariables
        {
            get
            {
                return _sampleVariables;
            }
        }

        /// <summary>
        /// Gets all the replicate variables
        /// </summary>
        public IEnumerable<string> AllReplicateVariables
        {
            get
            {
                return _replicateVariables;
            }
        }

        /// <summary>
        /// Gets all the replicate variables for the given sample
        /// </summary>
        /// <param name="sampleName">The name of the sample</param>
        /// <returns>The list of replicate variables for the given sample</returns>
        public IEnumerable<string> GetReplicateVariables(string sampleName)
        {
            // Matching uses case-sensitive equality on the sample name parsed from each replicate
            // variable name; a null sampleName throws.
            List<string> replicateVariables = new List<string>();
            foreach(string replicateVariable in AllReplicateVariables)
            {
                string sampleFromReplicateVariableName = ReaderCommonHelpers.ExtractSampleFromReplicateVariableName(replicateVariable);
                if(sampleName.Equals(sampleFromReplicateVariableName))
                {
                    replicateVariables.Add(replicateVariable);
                }
            }
            return replicateVariables;
        }

        /// <summary>
        /// Determines whether the variable exist
        /// </summary>
        /// <param name="name">The name of the variable</param>
        /// <returns>A value indicating whether the variable exist</returns>
        public bool IsVariable(string name)
        {
            return _variableMap.Keys.Contains(name);
        }

        /// <summary>
        /// Gets the specified variable
        /// </summary>
        /// <param name="name">The name of the variable</param>
        /// <returns>The variable</returns>
        public FormulaVariable GetVariable(string name)
        {
            // Throws KeyNotFoundException for an unknown name; check with IsVariable first.
            return _variableMap[name];
        }

        /// <summary>
        /// Gets the values of the given variable across the sample rows
        /// </summary>
        /// <param name="variableName">The name of the variable</param>
        /// <returns>A collection of values, or a single value if not a multi-row formula</returns>
        public List<double> GetValues(string variableName)
        {
            // Returns the stored list itself, so changes made by the caller alter the provider's
            // data.
            if(_variableData.ContainsKey(variableName))
            {
                return _variableData[variableName];
            }
            throw new ArgumentException(string.Format("Variable '{0}' not found", variableName));
        }

        /// <summary>
        /// Create the list of usable variables for this formula, according to the current result item
        /// These variables are the result of parsing applicable rows from the current result item
        /// However, only sample or replicate variables are created
        /// Also only rows that match the excitation and/or emission wavelength is used
        /// </summary>
        /// <param name="sourceRows">The rows to create the variables from</param>
        /// <param name="excitationWavelength">The excitation wavelength to filter rows by</param>
        /// <param name="emissionWavelength">The emission wavelength to filter rows by</param>
        public void CreateVariables(IEnumerable<ResultRow> sourceRows, int? excitationWavelength, int? emissionWavelength)
        {
            // All state is rebuilt on every call, so variables from an earlier item never carry
            // over.
            _variableMap.Clear();
            _variableData.Clear();
            _sampleVariables.Clear();
            _replicateVariables.Clear();

            foreach(var row in sourceRows)
            {
                // Is the row a part of a sample group and has wavelength filter match
                if(row.Sample != null
                    && row.Replicate != null
                    && !row.Disabled
                    && !row.Saturated
                    && row.Value != null
                    && !double.IsNaN(row.Value.Value)
                    && !double.IsInfinity(row.Value.Value)
                    && (!excitationWavelength.HasValue || row.ExcitationWavelength == excitationWavelength.Value)
                    && (!emissionWavelength.HasValue || row.EmissionWavelength == emissionWavelength.Value)
                    && (row.Plate != null && row.Plate.PlateTemplate != null))
                {
                    // The sample variable gathers the value of every accepted row of that sample;
                    // e.g. three replicates 1, 2 and 3 give [1, 2, 3].
                    string sampleVariableName = ReaderCommonHelpers.ToAllReplicatesVariableName(row.Sample.Name);
                    if(_variableMap.Keys.Contains(sampleVariableName))
                    {
                        _variableData[sampleVariableName].Add(row.Value.Value);
                    }
                    else
                    {
                        _variableMap[sampleVariableName] = new FormulaVariable()
                        {
                            Id = Guid.NewGuid(),
                            Sample = row.Sample,
                            Name = sampleVariableName,
                            Replicate = null,
                        };
                        _variableData[sampleVariableName] = new List<double>() { row.Value.Value };
                        _sampleVariables.Add(sampleVariableName);
                    }

                    // A replicate name already seen keeps its first value, and later rows with the
                    // same name are not added to it.
                    string replicateVariableName = GetReplicateVariableName(row);
                    if(!string.IsNullOrWhiteSpace(replicateVariableName))
                    {
                        if(!_variableMap.Keys.Contains(replicateVariableName))
                        {
                            _variableMap[replicateVariableName] = new FormulaVariable()
                            {
                                Id = Guid.NewGuid(),
                                Sample = row.Sample,
                                Name = replicateVariableName,
                                Replicate = row.Replicate,
                            };
                            _variableData[replicateVariableName] = new List<double>() { row.Value.Value };
                            _replicateVariables.Add(replicateVariableName);
                        }
                    }
                }
            }

            // Averages need the complete sample lists, so they are built only after all rows are
            // read.
            CalculateAverages();
        }

        private static void PrintVariables(IDictionary<string, List<double>> calculated)
        {
            foreach(var key in calculated.Keys.OrderBy(x => x))
            {
                List<double> list = calculated[key];
                if((list.Count == 0) || (list.Count == 1))
                {
                    continue;
                }

                StringBuilder sb = new StringBuilder(string.Format("\"{0}\"", list[0]));
                foreach(double value in list.Skip(1))
                {
                    sb.Append(string.Format(" ,\"{0}\"", value));
                }
            }
        }

        private string GetReplicateVariableName(ResultRow row)
        {
            // Plate and template are non-null here because CreateVariables only passes rows that
            // have both. Rows on a WBS plate are named after the plate.
            if(row.Plate.PlateTemplate.Type == PlateTemplateType.WBS)
            {
                return ReaderCommonHelpers.ToVariableName(row.Plate.Name); 
            }
            // Without a well no replicate variable is created; the row still counts toward the
            // sample variable.
            if (row.Well != null && row.Replicate != null)
            {
                return ReaderCommonHelpers.ToVariableName(row.Sample.Name, row.Well.WellLocationX, row.Well.WellLocationY, row.Plate.PlateTemplate.WellCountY, ' ');
            }
            return null;
        }
        /// <summary>
        /// Adds one average variable per sample, holding the mean of its all-replicates list; e.g.
        /// [1, 2, 3] gives [2].
        /// </summary>
        private void CalculateAverages()
        {
            // Sample variables are copied to a list first because adding to _variableMap while
            // enumerating its values would throw.
            List<FormulaVariable> sampleVariables = new List<FormulaVariable>();
            foreach(FormulaVariable formulaVariable in _variableMap.Values)
            {                
                //All sample variables have no replicate
                if(formulaVariable.Replicate == null)
                {
                    sampleVariables.Add(formulaVariable);
                }
            }
            foreach(FormulaVariable sample in sampleVariables)
            {
                string averageVariableName = ReaderCommonHelpers.ToAverageVariableName(sample.Sample.Name);
                if(!_variableMap.Keys.Contains(averageVariableName))
                {
                    _variableMap[averageVariableName] = new FormulaVariable()
                    {
                        Id = Guid.NewGuid(),
                        Sample = sample.Sample,
                        Name = averageVariableName,
                        Replicate = null,
                    };
                    string allReplicateVariableName = ReaderCommonHelpers.ToAllReplicatesVariableName(sample.Sample.Name);
                    // The source list is never empty, since each sample variable is created with
                    // one value, so Average does not throw.
                    _variableData[averageVariableName] = new List<double>() { _variableData[allReplicateVariableName].Average() };
                }
            }
        }
    }
}
