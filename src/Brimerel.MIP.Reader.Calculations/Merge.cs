using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    /// <summary>
    /// Merges the source datasets into one continuous dataset.
    /// </summary>
    public class Merge : ReductionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Merge"/> class.
        /// </summary>
        public Merge()
        {
            DataSources = new List<ResultItem>();
        }

        /// <summary>
        /// Gets or sets the data sources.
        /// </summary>
        /// <value>
        /// The data sources.
        /// </value>
        public List<ResultItem> DataSources { get; set; }

        /// <summary>
        /// Retrieves the step parameters.
        /// </summary>
        /// <param name="tree">The tree.</param>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            var dataStep = (MergeDataStep)Step;
            DataSources.Clear();
            if (dataStep.Steps != null)
            {
                foreach (var step in dataStep.Steps)
                {
                    // Matches the tree node whose step has the id of a configured source step. A
                    // step with no matching node adds no data source, so DataSources can hold
                    // fewer items than the configured steps.
                    Func<ResultTreeNode, ResultItem> retrieveTreeNode = node => node.Step != null && node.Step.Id == step.Id ? node.Calculation.Item : null;
                    var item = tree.TraverseTree(retrieveTreeNode);
                    if (item != null)
                    {
                        DataSources.Add(item);
                    }
                }
            }

            if (DataSources.Any())
            {
                // Wavelength, multipoint, polarization and data type settings come from the first
                // source only. The merged result is always kinetic because each source becomes a
                // block of iterations.
                Item.WavelengthInfo = DataSources[0].WavelengthInfo;
                Item.IsKinetic = true;
                Item.IsMultipoint = DataSources[0].IsMultipoint;
                Item.IsPolarization = DataSources[0].IsPolarization;
                Item.ResultDataType = DataSources[0].ResultDataType;
                Item.SetResultDataType(ResultDataType.Single, false); // set to "merged" data type
            }
        }


        /// <summary>
        /// Calculates this instance.
        /// </summary>
        /// <returns></returns>
        public override bool Calculate()
        {
            var dataStep = (MergeDataStep)Step;

            Errors.Clear();
            Item.ResultData.Clear();

            // At least two configured source steps are required; this counts the configured steps,
            // not the sources found in the tree.
            if (dataStep.Steps == null || dataStep.Steps.Count < 2)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Severity = Severity.Error,
                    Message = Resources.Calculations.MoreItemsNeeded,
                    Property = string.Empty,
                    StepId = Step.Id
                });

                return false;
            }

            try
            {
                // Each source's iterations are shifted past those of the sources before it.
                // Example: a first source with iterations 0 to 4 sets startIter to 5, so a second
                // source with 0 to 2 becomes 5 to 7 and the next source starts at 8.
                int startIter = 0;
                foreach (var source in DataSources)
                {
                    // Starts at 0, so a source that is empty or has only unset (-1) iterations
                    // still advances the offset by one.
                    int lastIter = 0;
                    foreach (ResultRow row in source.ResultData)
                    {
                        // keep track of last iteration number to update iteration of next data source:
                        if (lastIter < row.Iteration)
                        {
                            lastIter = row.Iteration;
                        }

                        // The iteration is changed on the clone, not on the source row.
                        ResultRow clone = row.Clone(false);
                        if (clone.Iteration == -1) // some result data may not have the iteration set
                        {
                            clone.Iteration = startIter;
                        }
                        else
                        {
                            clone.Iteration += startIter;
                        }
                        Item.ResultData.Add(clone);
                    }

                    // reset initial iteration to the last iteration of the previous data source
                    startIter += lastIter + 1;
                }
            }
            catch (Exception)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Severity = Severity.Error,
                    Message = Resources.Calculations.GeneralInvalidSourceData,
                    Property = string.Empty,
                    StepId = Step.Id
                });

                // Rows added before the failure are discarded, so a failed merge leaves no partial
                // result.
                Item.ResultData.Clear();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates this instance.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="targetItem"></param>
        /// <returns></returns>
        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Merging needs the data sources resolved from the tree, so only the parameterless
            // overload is supported.
            throw new NotSupportedException();
        }
    }
}
