/*
 * Builds formula variables from result rows and serves those rows back to the base provider.
 * Update filters the rows, keeps them in _sourceRows, derives variables from them, then passes the
 * variables to the base Update. Rows are grouped by sample. A group on a cuvette plate yields one
 * variable named after the plate. Any other group yields a sample variable plus one variable per
 * well replicate. Any name produced more than once is stored as null and then dropped, so
 * colliding names yield no variable at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.DataSource;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.General.FormulaCalculator
{
    public class FormulaVariableProvider : FormulaVariableProviderBase
    {
        private List<ResultRow> _sourceRows;
        public FormulaVariableProvider()
        {
            // SetSaturatedToNan is a base-class property, switched on for every instance.
            SetSaturatedToNan = true;
        }

        public bool Update(List<ResultRow> sourceRows, List<SampleGroup> sampleGroups, out string error)
        {
            // Only enabled rows that have a sample and that share a group with sampleGroups (via
            // HaveAnyMatching) are kept. CollectRows reads this field, so Update must run before
            // the base class asks for rows.
            _sourceRows = sourceRows.Where(s=>s.Disabled == false && s.Sample != null && s.SampleGroups.HaveAnyMatching(sampleGroups)).ToList();
            List<FormulaVariable> variables = CreateVariables(out error);
            // Any non-empty error stops here and skips the base Update.
            if (!String.IsNullOrEmpty(error))
            {
                return false;
            }
            return Update(variables, out error);
        }

        /// <summary>
        /// Returns the same filtered rows for every step and leaves isKinetic and isMultiwavelength
        /// unchanged.
        /// </summary>
        protected override List<ResultRow> CollectRows(Step step, ref bool isKinetic, ref bool isMultiwavelength)
        {
            return _sourceRows;
        }

        private List<FormulaVariable> CreateVariables(out string error)
        {
            error = null;
            var variables = new Dictionary<string, FormulaVariable>();
            // One group per distinct Sample; the group key is that sample.
            var rowsBySample = _sourceRows.GroupBy(row => row.Sample).ToList();//samples

            foreach (var group in rowsBySample)
            {
                var firstRow = group.FirstOrDefault();
                // The first row of a group decides the kind. A missing row, plate or non-cuvette
                // template type selects the sample/replicate path.
                bool isCuvette = firstRow != null && firstRow.Plate != null && firstRow.Plate.PlateTemplate.Type == PlateTemplateType.Cuvette;

                //check sample
                bool result = true;
                if (isCuvette)
                {
                    result = CreateCuvetteVariables(firstRow.Plate, group, variables, out error);
                }
                else
                {
                    result = CreateSampleAndReplicateVariables(group.Key, group, variables, out error);
                }
               
                if (!result)
                {
                    // On a reported failure, no partial result is returned; error carries the
                    // reason.
                    return new List<FormulaVariable>();
                }
            }

            // Null entries mark names that were added more than once, so they are filtered out
            // here.
            return variables.Values.Where(x => x != null).ToList();
        }

        private bool CreateCuvetteVariables(Plate plate, IEnumerable<ResultRow> rows, Dictionary<string, FormulaVariable> variables, out string error)
        {
            // The cuvette variable takes the plate's name and the first row's sample and
            // replicate.
            string variableName = plate.Name.ToVariableName();
            ResultRow firstRow = rows.FirstOrDefault();
            Sample sample = firstRow?.Sample;
            Replicate replicate = firstRow?.Replicate;
            var variable = new FormulaVariable
            {
                Id = Guid.NewGuid(),
                Sample = sample,
                Replicate = replicate,
                Name = variableName
            };
            return TryAddCuvetteVariable(variable, variables, out error);
        }

        private bool CreateSampleAndReplicateVariables(Sample sample, IEnumerable<ResultRow> rows, Dictionary<string, FormulaVariable> variables, out string error)
        {
            string variableName = sample.Name.ToVariableName();
            var sampleFormulaVariable = new FormulaVariable
            {
                Id = Guid.NewGuid(),
                Sample = sample,
                Name = variableName
            };

            // The && short-circuits, so replicate variables are added only when the sample
            // variable was added.
            return TryAddSampleVariable(sampleFormulaVariable, variables, out error) &&
                   AddReplicateVariables(sample, rows, variables, out error);
        }

        private bool AddReplicateVariables(Sample sample, IEnumerable<ResultRow> sampleRows, Dictionary<string, FormulaVariable> variables, out string error)
        {
            error = null;
            // Rows lacking a replicate, well or plate are skipped silently.
            foreach (var row in sampleRows.Where(x => x.Replicate != null && x.Well != null && x.Plate != null))
            {
                // The name combines the sample name with the well's X/Y location and the
                // template's WellCountY.
                string variableName = sample.Name.ToVariableName(row.Well.WellLocationX, row.Well.WellLocationY, row.Plate.PlateTemplate.WellCountY);
                var variable = new FormulaVariable
                {
                    Id = Guid.NewGuid(),
                    Sample = sample,
                    Replicate = row.Replicate,
                    Name = variableName
                };

                if (!TryAddReplicateVariable(variable, variables, out error))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// If the name is already a key, the entry becomes null. Example: a plate and a sample both
        /// named "A" leave dict["A"] = null, and a third "A" keeps it null. error stays null and
        /// the result is true in every case.
        /// </summary>
        private bool TryAddCuvetteVariable(FormulaVariable variable, Dictionary<string, FormulaVariable> dict, out string error)
        {
            string variableName = variable.Name;
            if (dict.ContainsKey(variableName))
            {
                variable = null;
            }
            error = null;
            dict[variableName] = variable;
            return true;
        }

        /// <summary>
        /// Same duplicate rule as TryAddCuvetteVariable, applied to sample variables.
        /// </summary>
        private bool TryAddSampleVariable(FormulaVariable variable, Dictionary<string, FormulaVariable> dict, out string error)
        {
            string variableName = variable.Name;
            if (dict.ContainsKey(variableName))
            {
                variable = null;
            }
            error = null;
            dict[variableName] = variable;
            return true;
        }

        /// <summary>
        /// Same duplicate rule again, so a replicate name that clashes with a sample name removes
        /// both.
        /// </summary>
        private bool TryAddReplicateVariable(FormulaVariable variable, Dictionary<string, FormulaVariable> dict, out string error)
        {
            string variableName = variable.Name;
            if (dict.ContainsKey(variableName))
            {
                variable = null;
            }
            error = null;
            dict[variableName] = variable;
            return true;
        }
    }
}
