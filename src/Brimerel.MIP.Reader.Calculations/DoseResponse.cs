/*
 * Turns fitted dose-response curves into effective-dose (ED) result rows, one per sample group and
 * enabled ED level. RetrieveStepParameters must run before Calculate: it copies the ED levels,
 * sample groups and the ratio flag from the step and the result tree into properties. Calculate
 * then clears earlier output, validates, filters the input rows, fits one curve per group and
 * hands off to FillTargetRows. FillTargetRows reads back the fitted x for each requested signal
 * level. It writes each row both to Item.ResultData and to TargetRows, keyed by sample group id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Calculations
{
    public class DoseResponse : CurveFitBase, IDoseResponseCalculation
    {
        public DoseResponse() : base()
        {
            TargetRows = new Dictionary<Guid, List<DoseResponseResultRow>>();
        }
        public List<EDValue> EDValues { get; set; }
        public bool IsRatio { get; set; }
        /// <summary>
        /// Rows grouped by sample group id; a group has an entry only once it has produced at least
        /// one finite ED value.
        /// </summary>
        public Dictionary<Guid, List<DoseResponseResultRow>> TargetRows { get; private set; }
        protected List<SampleGroup> SampleGroups { get; private set; } 

        /// <summary>
        ///   Retrieves all the needed data from the source tree
        /// </summary>
        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);
            DoseResponseStep doseResponseStep = Step as DoseResponseStep;
            // Other step types leave EDValues, IsRatio and SampleGroups as they were.
            if (null == doseResponseStep) return;
            if (null != doseResponseStep.EDValues)
            {
                EDValues = doseResponseStep.EDValues;
            }
            // Yields the node's step only when it is a NormalizationStep; any other step type maps
            // to null.
            Func<ResultTreeNode, NormalizationStep> accFunc = node =>
            {
                var step = node.Step;
                if (null != step && !(step is NormalizationStep)) return null;
                return step as NormalizationStep;
            };

            var normalizationStep = tree.TraverseTree(accFunc) as NormalizationStep;
            // A normalization step whose IsRatio is unset is treated as ratio data.
            IsRatio = normalizationStep.IsRatio ?? true;
            SampleGroups = doseResponseStep.SampleGroups;
        }

        public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
        {
            // Both outputs are emptied first, so a run that fails validation leaves no stale rows
            // behind.
            targetItem.ResultData.Clear();
            TargetRows.Clear();

            if (!ValidateInputData()) return false;
            FilterRows(ref rows);
            CreateCurveFits(rows);
            FillTargetRows();
            return true;
        }

        public string GetSampleGroupName(Guid id)
        {
            return SampleGroups.Where(x => x.Id == id).FirstOrDefault().Name;
        }

        protected override void FillTargetRows(IEnumerable<ResultRow> targets = null)
        {
            ICurveFit curveFit;
            foreach (Guid groupId in CurveFits.Keys)
            {
                curveFit = CurveFits[groupId];
                // Groups whose fit failed or has more than one root produce no rows at all.
                if (curveFit.IsFitOK && !curveFit.HasMultipleRoots)
                {
                    double ed;
                    double percentageBasedOnRatio;
                    for (int i = 0; i < EDValues.Count; i++)
                    {
                        if (EDValues[i].Enabled)
                        {
                            List<CurveFitResultRow> standardRows = StandardRows[groupId];
                            // Each ED row is copied from the group's first standard row, so it
                            // inherits that row's fields before they are overwritten below.
                            DoseResponseResultRow resultRow = ResultRow.Construct<ResultRow, DoseResponseResultRow>(standardRows.First());
                            resultRow.Disabled = false;
                            resultRow.Saturated = false;
                            // Ratio data is inverted against 100, so with ED level 20 the curve is
                            // solved at y = 80; otherwise it is solved at y = 20.
                            if (IsRatio)
                            {
                                percentageBasedOnRatio = 100 - EDValues[i].Value;
                            }
                            else
                            {
                                percentageBasedOnRatio = EDValues[i].Value;
                            }
                            ed = CurveFits[groupId].GetXGivenY(percentageBasedOnRatio, false);

                            // An infinite or NaN x is dropped silently, and the constructed row is
                            // discarded.
                            if (!Double.IsInfinity(ed) && !Double.IsNaN(ed))
                            {
                                resultRow.EDLevel = EDValues[i].Value;
                                resultRow.EDLevelId = EDValues[i].Id;
                                resultRow.FittedEDSignal = percentageBasedOnRatio;
                                // The dose unit comes from the first standard row's sample.
                                resultRow.Value = new ÜberValue { Value = ed, Unit = standardRows.First().Sample.Unit, ResultValueType = ResultValueTypes.Numeric };
                                resultRow.SampleGroup = groupId;
                                if (TargetRows.ContainsKey(groupId))
                                {
                                    TargetRows[groupId].Add(resultRow);
                                }
                                else
                                {
                                    TargetRows.Add(groupId, new List<DoseResponseResultRow> { resultRow });
                                }

                                Item.ResultData.Add(resultRow);
                            }
                        }
                    }                    
                }
            }
        }

        protected override string GetErrorMessage(CurveFitError type, object aux = null)
        {
            // aux is read as the sample group id only when it is a boxed Guid; anything else falls
            // back to the generic messages.
            Guid groupId = aux is Guid ? (Guid)aux : Guid.Empty;
            switch (type)
            {
                // Each of these two fit errors gets a message naming the sample group when that
                // group is found. Otherwise the generic curve-fit text is used.
                case CurveFitError.CurveFitMultipleRoots:
                    if (groupId != Guid.Empty)
                    {
                        var sampleGroup = SampleGroups.Where(sg => sg.Id == groupId).FirstOrDefault();
                        if (sampleGroup != null)
                        {
                            return string.Format(Resources.Calculations.DoseResponseMultipleRoots, sampleGroup.Name);
                        }
                    }                    
                    return Resources.Calculations.CurveFitMultipleRoots;
                case CurveFitError.CurveFitLowR2:
                    if (groupId != Guid.Empty)
                    {
                        var sampleGroup = SampleGroups.Where(sg => sg.Id == groupId).FirstOrDefault();
                        if (sampleGroup != null)
                        {
                            return string.Format(Resources.Calculations.DoseResponseLowR2, sampleGroup.Name);
                        }
                    }
                    return Resources.Calculations.CurveFitLowR2;
                default:
                    return base.GetErrorMessage(type, aux);
            }
        }
    }
}
