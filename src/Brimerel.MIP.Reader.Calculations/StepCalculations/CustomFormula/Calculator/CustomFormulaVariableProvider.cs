/*
 * Supplies formula variables with data read from a result tree. Update stores the tree and sample
 * group and then hands off to the base Update. The overridden CollectRows finds the tree node
 * whose step id matches the requested step and returns that node's sorted rows, along with its
 * kinetic and multiwavelength flags. CreateFilteredItem builds an item for one variable: it clones
 * the source node's item without its rows, fills it with the provider's data for that variable,
 * and narrows the wavelength info to the variable's wavelengths. The tree must be set through
 * Update before any non-null step is looked up, otherwise FindNode throws.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Variables;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.DomainKnowledge;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula.Calculator
{
    public class CustomFormulaVariableProvider : FormulaVariableProviderBase 
    {
        /// <summary>
        /// Set by Update. FindNode throws if this is still null when a non-null step is looked up.
        /// </summary>
        private ResultTree _resultTree;

        public bool Update(List<FormulaVariable> variables, ResultTree resultTree, SampleGroup sampleGroup, out string error)
        {
            error = null;

            // The tree and sample group are stored before the base Update runs, so later lookups
            // in CollectRows and CreateFilteredItem use this tree.
            _resultTree = resultTree;
            SampleGroup = sampleGroup;
            
            return Update(variables, out error);
        }

        public ResultItem CreateFilteredItem(string name)
        {
            // Expects the named variable to exist and its data source step to have a calculated
            // node in the tree, because the node's Calculation is used without a check.
            var variable = GetVariable(name);
            var node = FindNode(variable.DataSourceStep);
            // Keeps the node item's metadata but not its rows. The rows come from the provider's
            // data for this variable instead.
            var result = node.Calculation.Item.CloneWithoutData();
            result.ResultData = GetData(name);
            result.WavelengthInfo = GetUpdatedWavelengthInfo(result.WavelengthInfo, variable);

            return result;
        }

        protected override List<ResultRow> CollectRows(Step step, ref bool isKinetic, ref bool isMultiwavelength)
        {
            var node = FindNode(step);

            // When the node or its calculation item is missing, both flags keep their incoming
            // values and the rows below come back as an empty list.
            if (node != null && node.Calculation != null && node.Calculation.Item != null)
            {
                isKinetic = node.Calculation.Item.IsKinetic;
                isMultiwavelength = node.Calculation.Item.WavelengthInfo.IsMultiWavelength;
            }

            return GetDataFromNode(node);
        }

        private List<ResultRow> GetDataFromNode(ResultTreeNode node)
        {
            var item = node?.Calculation?.Item;

            return item != null ? item.GetSortedData() : new List<ResultRow>();
        }

        private ResultTreeNode FindNode(Step step)
        {
            // A null step gives a null node, which GetDataFromNode turns into no rows.
            if (step == null)
            {
                return null;
            }

            if (_resultTree == null)
            {
                throw new Exception("Result tree is null");
            }

            var id = step.Id;
            // The selector returns the node whose step id matches, or null. The result is cast
            // with as, so a return value that is not a ResultTreeNode becomes null.
            var result = _resultTree.TraverseTree(node => node.Step?.Id == id ? node : null);

            return result as ResultTreeNode;
        }

        private WavelengthInfo GetUpdatedWavelengthInfo(WavelengthInfo wavelengthInfo, FormulaVariable variable)
        {
            var excWvl = variable.ExcitationWavelength;
            var emWvl = variable.EmissionWavelength;

            // With neither wavelength set, the item's wavelength info is returned unchanged. If
            // only one is set, FilterWavelengths receives the other one as null.
            if (!excWvl.HasValue && !emWvl.HasValue)
            {
                return wavelengthInfo;
            }

            return wavelengthInfo.FilterWavelengths(excWvl, emWvl);
        }
    }
}
